using System.Collections.Generic;
using Sydavex.ViewModels;

namespace Sydavex.Models
{
    /// <summary>
    /// Lab order type from /master/orderstypes. Id 0 is kept for the "All" entry of the filter.
    /// </summary>
    public class OrderType
    {
        public int OrdersTypeId { get; set; }

        public string OrdersTypeName { get; set; }

        public string OrdersTypeCode { get; set; }
    }

    /// <summary>
    /// One page of lab results; TotalNumberOfRecords counts every match, not just this page.
    /// </summary>
    public class EhrLabResultResponseModel
    {
        public List<EhrLabRecordListViewModel> Results { get; set; }

        public long TotalNumberOfRecords { get; set; }
    }

    /// <summary>
    /// Success flag and text of a server action; the web token calls carry the token in Message.
    /// </summary>
    public class MessageResponse
    {
        public bool IsSuccess { get; set; }

        public string Message { get; set; }
    }
}

namespace Sydavex.ViewModels
{
    /// <summary>
    /// A row of the lab results list, with the dates already formatted by the server.
    /// </summary>
    public class EhrLabRecordListViewModel
    {
        public long EhrLabId { get; set; }

        public string PatientName { get; set; }

        public string PatientDobText { get; set; }

        public string StatusName { get; set; }

        public string TestName { get; set; }

        public string OrdersTypeName { get; set; }

        public string ObrDateText { get; set; }

        public string FacilityName { get; set; }

        public string DoctorNameText { get; set; }
    }
}
