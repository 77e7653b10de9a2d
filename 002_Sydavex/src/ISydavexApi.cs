/*
 * Declares the app's HTTP calls to its back end as a Refit interface: Refit generates the
 * implementation, fills each {name} route segment from the same-named parameter, sends [Query]
 * arguments as query-string pairs, serializes [Body] arguments as the request body and
 * deserializes each response into the Task's result type. Every call except GetVerificationTypes,
 * GetSpecialityTypes, GetStates and GetMasterData takes a token string that Refit sends unchanged
 * as the Authorization header, so callers supply the whole header value. A non-success status code
 * faults the returned task with Refit's ApiException.
 */
using System.Threading.Tasks;
using Sydavex.Models;
using Sydavex.ViewModels;
using Refit;
using System.Collections.Generic;
using System;

namespace Sydavex
{
    public interface ISydavexApi
    {
        #region Notification
        /// <summary>
        /// Paging defaults to page 1 of 50 items; both ints are always sent as query parameters.
        /// </summary>
        [Get("/notifications")]
        Task<NotificationResponse> GetNotifications([Header("Authorization")]string token,
            [Query] int page = 1, [Query] int pageSize = 50);
        #endregion

        #region Labs
        /// <summary>
        /// Order types live under /master but, unlike the four other master reads, need the token.
        /// </summary>
        [Get("/master/orderstypes")]
        Task<List<OrderType>> GetLabTypes([Header("Authorization")]string token);

        /// <summary>
        /// Shares its route with GetLabResultById, which reads the same response into EhrLabResult
        /// instead of this view model.
        /// </summary>
        [Get("/provider/labresult/{ehrLabId}")]
        Task<EhrLabRecordListViewModel> GetLabResult([Header("Authorization")] string token, long ehrLabId);
        /// <summary>
        /// Review and open are PUTs without a body; the id in the route alone picks the lab result.
        /// </summary>
        [Put("/provider/labresult/{ehrLabId}/review")]
        Task<MessageResponse> MarkEhrLabResultAsReviewed([Header("Authorization")] string token, long ehrLabId);
        [Put("/provider/labresult/{ehrLabId}/open")]
        Task<MessageResponse> MarkEhrLabResultAsOpenResult([Header("Authorization")] string token, long ehrLabId);
        #endregion

        [Get("/account/getwebtoken")]
        Task<MessageResponse> GetWebToken([Header("Authorization")]string token);
        /// <summary>
        /// fetchAll has no [Query] attribute, yet as an unrouted GET argument Refit still sends it
        /// in the query string. The defaults request profile images, exclude network patients and
        /// fetch 10 per page; dob is a plain string, so its format is whatever the caller passes.
        /// </summary>
        [Get("/provider/patients")]
        Task<SearchPersonReponseViewModel> GetAssociatedPerson([Header("Authorization")]string token, bool fetchAll = false,
            [Query] bool includeProfileImage = true, [Query] string keyword = null, [Query] string dob = null, [Query] bool includeNetworkPatients = false, [Query] int page = 1,
             [Query] int pageSize = 10);
        /// <summary>
        /// personId is a string here, while the per-person record calls below take a Guid.
        /// </summary>
        [Get("/persons/{personId}")]
        Task<PersonDetail> GetPersonDetail([Header("Authorization")]string token, string personId);
        /// <summary>
        /// A POST with no body; the patient id travels only in the query string.
        /// </summary>
        [Post("/provider/patient/requestaccess")]
        Task<MessageResponse> RequestPersonDetail([Header("Authorization")] string token, [Query]string personId);
        [Get("/provider/profile")]
        Task<ProfileDetail> GetProfile([Header("Authorization")]string token);
        /// <summary>
        /// Same route as GetUnreadNotifictionCount; the two differ only in the model the response
        /// is read into.
        /// </summary>
        [Get("/notifications/getunreadnotificationcount")]
        Task<UnReadNotificationCountModel> GetNotificationsCount([Header("Authorization")] string token);
        /// <summary>
        /// The SubscribeDeviceToken model is serialized as the request body.
        /// </summary>
        [Post("/account/subscribedevicetoken")]
        Task SubscribeDeviceToken([Header("Authorization")] string token, [Body] SubscribeDeviceToken deviceToken);
        /// <summary>
        /// Unsubscribing is a DELETE whose device token and short device type id ride in the query
        /// string, not a body.
        /// </summary>
        [Delete("/account/unsubscribedevicetoken/")]
        Task UnSubscribeDeviceToken([Header("Authorization")] string token, [Query] string deviceToken, [Query]short deviceTypeId);
        /// <summary>
        /// Pending and reviewed reads hit the same /provider/labresults route and differ only in
        /// groupId's default, 1 here and 2 below. Passing groupId overrides the name:
        /// GetPendingLabResults(token, groupId: 2) sends the same query as
        /// GetReviewedLabResults(token).
        /// </summary>
        [Get("/provider/labresults")]
        Task<EhrLabResultResponseModel> GetPendingLabResults([Header("Authorization")] string token, [Query] Guid? personId = null, [Query] int? ordersTypeId = null, [Query] string keyword = null, [Query] int page = 1,
                   [Query] int pageSize = 50, [Query]int groupId = 1, [Query]short inpatientStatus = 0);
        [Get("/provider/labresults")]
        Task<EhrLabResultResponseModel> GetReviewedLabResults([Header("Authorization")] string token, [Query] Guid? personId = null, [Query] int? ordersTypeId = null, [Query] string keyword = null, [Query] int page = 1,
            [Query] int pageSize = 50, [Query]int groupId = 2, [Query]short inpatientStatus = 0);
        /// <summary>
        /// GetProviderHomeSummaryInfo issues this identical request and returns the same type.
        /// </summary>
        [Get("/provider/homesummary")]
        Task<ProviderHomeSummary> GetProviderHomeSummary([Header("Authorization")] string token);
        [Get("/notifications/getunreadnotificationcount")]
        Task<UnreadNotificationCount> GetUnreadNotifictionCount([Header("Authorization")] string token);
        [Get("/messages/getunreadmessagecount")]
        Task<UnreadMessageCount> GetUnreadMessageCount([Header("Authorization")] string token);
        [Get("/provider/homesummary")]
        Task<ProviderHomeSummary> GetProviderHomeSummaryInfo([Header("Authorization")] string token);
        [Get("/provider/ehr/{ehrId}")]
        Task<MedicalRecord> GetEhrById([Header("Authorization")]string token, long ehrId);
        /// <summary>
        /// The master reads from here to GetMasterData send no Authorization header, so they need
        /// no token from the caller.
        /// </summary>
        [Get("/master/verificationtypes")]
        Task<List<VerificationType>> GetVerificationTypes();
        [Get("/master/specialtytypes")]
        Task<List<SpecialityTypes>> GetSpecialityTypes();
        [Get("/master/states")]
        Task<List<States>> GetStates();
        [Get("/master/signupmaster")]
        Task<MasterDataModel> GetMasterData();
        /// <summary>
        /// Registration posts the RegisterModel as the body yet still requires a token.
        /// </summary>
        [Post("/provider/register")]
        Task<RegisterResponseModel> AddProvider([Header("Authorization")] string token, [Body] RegisterModel model);
        /// <summary>
        /// Uses the singular /notification segment, unlike the /notifications reads; the PUT has no
        /// body and the reply is read as a Notification.
        /// </summary>
        [Put("/notification/{id}/read")]
        Task<Notification> MarkNotificationAsRead([Header("Authorization")] string token, long id);
        [Get("/provider/labresult/{id}")]
        Task<EhrLabResult> GetLabResultById([Header("Authorization")] string token, long id);
        /// <summary>
        /// A POST with no body; the id alone names the record, and the reply is read as a
        /// MedicalRecord.
        /// </summary>
        [Post("/provider/ehrs/{id}/requestaccess")]
        Task<MedicalRecord> RequestEhrAccess([Header("Authorization")] string token, long id);
        [Get("/provider/patient/{personId}")]
        Task<PatientProfileDetails> GetPatientProfileDetails([Header("Authorization")] string token, string personId);

        #region Messages
        /// <summary>
        /// Each folder read defaults to page 1 of 50 and also sends fetchAll as a query flag.
        /// </summary>
        [Get("/messages/inbox")]
        Task<MessagesModel> GetInboxMessage([Header("Authorization")] string token, [Query] int page = 1, [Query] int pageSize = 50, [Query] bool fetchAll = false);
        [Get("/messages/sent")]
        Task<MessagesModel> GetSentMessage([Header("Authorization")] string token, [Query] int page = 1, [Query] int pageSize = 50, [Query] bool fetchAll = false);
        [Get("/messages/archive")]
        Task<MessagesModel> GetArchiveMessage([Header("Authorization")] string token, [Query] int page = 1, [Query] int pageSize = 50, [Query] bool fetchAll = false);
        #endregion

        [Get("/provider/ehr/shared")]
        Task<SharedMedicalRecords> GetSharedMedicalRecords([Header("Authorization")] string token, [Query] Guid? personId = null, [Query] int page = 1, [Query] int pageSize = 50);
        /// <summary>
        /// Reads use the plural /messages segment, while archive, unarchive and send below use the
        /// singular /message.
        /// </summary>
        [Get("/messages/conversations/{id}")]
        Task<MessageByIdModel> GetMessageById([Header("Authorization")] string token, long id);
        /// <summary>
        /// Archive and unarchive POST no body and read the reply as a bool.
        /// </summary>
        [Post("/message/{id}/archive")]
        Task<bool> ArchiveMessage([Header("Authorization")] string token, long id);
        [Post("/message/{id}/unarchive")]
        Task<bool> UnArchiveMessage([Header("Authorization")] string token, long id);
        /// <summary>
        /// The SendMessage model is the body; the reply is read as a Message.
        /// </summary>
        [Post("/message/send")]
        Task<Message> SendMessage([Header("Authorization")] string token, [Body] SendMessage model);
        /// <summary>
        /// A GET that carries the message text in the query string, which Refit URL-encodes,
        /// instead of in a body.
        /// </summary>
        [Get("/notifications/sendtouser")]
        Task<MessageResponse> SendToUser([Header("Authorization")] string token, [Query] string destinationUserName, [Query] string message);
        /// <summary>
        /// Both password calls take a token argument as well as their JSON body.
        /// </summary>
        [Post("/account/forgotpassword")]
        Task<ForgotPasswordResponse> ForgotPassword([Header("Authorization")] string token, [Body] ForgotPasswordModel model);
        [Post("/account/resetpassword")]
        Task<ForgotPasswordResponse> ResetPasswordByCode([Header("Authorization")] string token, [Body] ResetPasswordByCodeRequestModel model);
        [Get("/providerteam/providerbook")]
        Task<ProviderBookListResponseModel> GetProviderBookList([Header("Authorization")] string token, [Query] string keyword = null, [Query] int page = 1, [Query] int pageSize = 50);
        /// <summary>
        /// Narrows the provider book to one patient, whose Guid sits in the route; keyword and
        /// paging match GetProviderBookList.
        /// </summary>
        [Get("/providerteam/providerbook/bypatient/{personId}")]
        Task<ProviderBookListResponseModel> GetProviderBookListByPatient([Header("Authorization")] string token, Guid personId, [Query] string keyword = null, [Query] int page = 1, [Query] int pageSize = 50);

        #region Health Questionnaire
        /// <summary>
        /// Each questionnaire section is its own GET keyed by the patient's Guid, all returning
        /// HealthQuestionnaireResponseModel; answers go back to the server through the single
        /// SaveQuestionnaireAnswers POST body.
        /// </summary>
        [Get("/hpq/conditions/{personId}")]
        Task<HealthQuestionnaireResponseModel> GetConditionQuestions([Header("Authorization")] string token, Guid personId);
        [Get("/hpq/aboutyou/{personId}")]
        Task<HealthQuestionnaireResponseModel> GetAboutYouQuestions([Header("Authorization")] string token, Guid personId);
        [Get("/hpq/emotionalhealth/{personId}")]
        Task<HealthQuestionnaireResponseModel> GetEmotionalHealthQuestions([Header("Authorization")] string token, Guid personId);
        [Get("/hpq/tobaccoandalcohol/{personId}")]
        Task<HealthQuestionnaireResponseModel> GetTobaccoQuestions([Header("Authorization")] string token, Guid personId);
        [Get("/hpq/screeningandexams/{personId}")]
        Task<HealthQuestionnaireResponseModel> GetScreeningExamQuestions([Header("Authorization")] string token, Guid personId);
        [Get("/hpq/nutrition/{personId}")]
        Task<HealthQuestionnaireResponseModel> GetNutritionQuestions([Header("Authorization")] string token, Guid personId);
        [Get("/hpq/exercise/{personId}")]
        Task<HealthQuestionnaireResponseModel> GetExerciseQuestions([Header("Authorization")] string token, Guid personId);
        [Post("/hpq/save")]
        Task<QuestionnaireResponseModel> SaveQuestionnaireAnswers([Header("Authorization")] string token, [Body] SaveQuestionnaireRequestModel model);
        /// <summary>
        /// Shares the QuestionnaireResponseModel result type with the save call.
        /// </summary>
        [Get("/hpq/getunansweredquestion/{personId}")]
        Task<QuestionnaireResponseModel> GetUnansweredQuestion([Header("Authorization")] string token, Guid personId);
        #endregion

        #region Condition
        /// <summary>
        /// Each record kind from here to Files follows one pattern: GET /{kind}/person/{personId}
        /// lists a patient's items and GET /{kind}/{id} fetches one by its long id.
        /// </summary>
        [Get("/conditions/person/{personId}")]
        Task<List<Condition>> GetConditions([Header("Authorization")] string token, Guid personId);

        [Get("/conditions/{id}")]
        Task<Condition> GetConditionById([Header("Authorization")] string token, long id);
        #endregion Condition

        #region Allergy
        [Get("/allergies/person/{personId}")]
        Task<List<Allergy>> GetAllergies([Header("Authorization")] string token, Guid personId);

        [Get("/allergies/{id}")]
        Task<Allergy> GetAllergyById([Header("Authorization")] string token, long id);
        #endregion Allergy

        #region Historys
        /// <summary>
        /// The route segment is spelled historys, and Refit sends it exactly as written.
        /// </summary>
        [Get("/historys/person/{personId}")]
        Task<List<History>> GetHistory([Header("Authorization")] string token, Guid personId);

        [Get("/historys/{id}")]
        Task<History> GetHistoryById([Header("Authorization")] string token, long id);
        #endregion Historys

        #region Immunizations
        [Get("/immunizations/person/{personId}")]
        Task<List<Immunization>> GetImmunizations([Header("Authorization")] string token, Guid personId);

        [Get("/immunizations/{id}")]
        Task<Immunization> GetImmunizationById([Header("Authorization")] string token, long id);
        #endregion Immunizations

        #region Medications
        [Get("/medications/person/{personId}")]
        Task<List<Medication>> GetMedications([Header("Authorization")] string token, Guid personId);

        [Get("/medications/{id}")]
        Task<Medication> GetMedicationById([Header("Authorization")] string token, long id);
        #endregion Medications
        #region Procedures
        [Get("/procedures/person/{personId}")]
        Task<List<Procedure>> GetProcedures([Header("Authorization")] string token, Guid personId);

        [Get("/procedures/{id}")]
        Task<Procedure> GetProcedureById([Header("Authorization")] string token, long id);
        #endregion Procedures

        #region Results
        [Get("/results/person/{personId}")]
        Task<List<Result>> GetResults([Header("Authorization")] string token, Guid personId);

        [Get("/results/{id}")]
        Task<Result> GetResultById([Header("Authorization")] string token, long id);
        #endregion Results

        #region Vitalsigns
        /// <summary>
        /// Vital signs are read into Measurement objects from the vitalsigns routes.
        /// </summary>
        [Get("/vitalsigns/person/{personId}")]
        Task<List<Measurement>> GetMeasurements([Header("Authorization")] string token, Guid personId);

        [Get("/vitalsigns/{id}")]
        Task<Measurement> GetMeasurementById([Header("Authorization")] string token, long id);
        #endregion Vitalsigns

        #region Files
        [Get("/files/person/{personId}")]
        Task<List<EhrFile>> GetFiles([Header("Authorization")] string token, Guid personId);

        [Get("/files/{id}")]
        Task<EhrFile> GetFileById([Header("Authorization")] string token, long id);
        #endregion Files

        /// <summary>
        /// Like GetWebToken, this token comes back inside a MessageResponse rather than a dedicated
        /// type.
        /// </summary>
        [Get("/account/getemraccesstoken")]
        Task<MessageResponse> GetEmrAccessToken([Header("Authorization")] string token);
    }
}
