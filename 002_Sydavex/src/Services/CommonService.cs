/*
 * Builds an alphabetically ordered list of associated patients for the signed-in user. It makes
 * one API call with the stored token, keeps only people who have a user id, and maps each one to
 * an AssociatedPatient.
 */
using Sydavex.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Sydavex.Services
{
    public class CommonService
    {
        public CommonService()
        {
        }

        public async Task<List<AssociatedPatient>> GetAssociatedPatients()
        {
            List<AssociatedPatient> associatedPatientList = new List<AssociatedPatient>();
            var response = await App.SydavexApi.GetAssociatedPerson(services.Settings.Token,
                true, false, null, null, false, 1, 10);
            if (response != null)
            {
                var associatedperson = response.Results.Where(x => x.UserId != null).ToList();
                if (associatedperson.Count() > 0)
                {
                    foreach(var person in associatedperson)
                    {
                        // Guid.Parse throws on a person id that is not a GUID, which ends the
                        // whole call. A null first name still gives " Lee", because concatenation
                        // treats null as empty.
                        associatedPatientList.Add(new AssociatedPatient()
                        {
                            PersonId = Guid.Parse(person.PersonId),
                            UserId = person.UserId,
                            Name = person.FirstName + " " + person.LastName
                        });
                    }
                    associatedPatientList = associatedPatientList.OrderBy(x => x.Name).ToList();
                }
            }
            // The result is never null: an empty list comes back when the response is null or
            // nobody has a user id.
            return associatedPatientList;
        }
    }
}
