/*
 * Plain models that Json.NET fills from API responses: a sign-in token reply, an error body with
 * per-field messages, a postal address and a linked patient. Only Error has logic: Parse turns a
 * response body into an Error, or into null when the body cannot be read as JSON.
 */
using System;
using Newtonsoft.Json;
namespace Sydavex.Models
{
public class Access
{
    /// <summary>
    /// These snake-case names match the keys of an OAuth 2.0 token response, so Json.NET binds them
    /// without attributes.
    /// </summary>
    public string access_token { get; set; }
    public string token_type { get; set; }
    public int expires_in { get; set; }
    public string refresh_token { get; set; }
    public string userType { get; set; }
    public string personId { get; set; }
    public string userName { get; set; }
    public string grant_type { get; set; }
    public string accountExpirationDate { get; set; }
    /// <summary>
    /// Flags and counts here are strings, so callers must parse them themselves.
    /// </summary>
    public string isProfileCompleted { get; set; }
    public string sectionsCount { get; set; }
    public string userVerification { get; set; }
}

public class Error
{
    public string error { get; set; }
    public string error_description { get; set; }
    public Modelerror[] modelErrors { get; set; }
    /// <summary>
    /// Typed as object so any JSON value (string, number or nested object) can bind.
    /// </summary>
    public object referenceKey { get; set; }

    /// <summary>
    /// The error in a response body; null when the body is empty or not JSON, such as a
    /// gateway's HTML page.
    /// </summary>
    public static Error Parse(string content)
    {
        try
        {
            // Null becomes an empty string because DeserializeObject throws ArgumentNullException
            // on null, whereas empty text yields null.
            return JsonConvert.DeserializeObject<Error>(content ?? string.Empty);
        }
        catch (JsonException)
        {
            // Only JSON errors are caught, and any other exception still reaches the caller.
            return null;
        }
    }
}

public class Modelerror
{
    public string Key { get; set; }
    public string Value { get; set; }
}

public class Address
{
    public long AddressId { get; set; }
    public string AddressName { get; set; }
    public string AddressType { get; set; }
    /// <summary>
    /// The nullable fields stay null when a key is missing, rather than taking 0 or false.
    /// </summary>
    public int? AddressTypeId { get; set; }
    public string City { get; set; }
    public string CreatedAt { get; set; }
    public string PersonId { get; set; }
    public bool? PrimaryInd { get; set; }
    public string State { get; set; }
    public string Status { get; set; }
    public int? StatusId { get; set; }
    public string StreetAddress1 { get; set; }
    public string StreetAddress2 { get; set; }
    public string UpdatedAt { get; set; }
    public bool? UserInd { get; set; }
    public string Zip { get; set; }
    public string Zip4 { get; set; }
}

    public class AssociatedPatient
    {
        public string Name { get; set; }
        public string UserId { get; set; }
        /// <summary>
        /// Here PersonId is a Guid, while Address.PersonId is a string.
        /// </summary>
        public Guid? PersonId { get; set; }
    }
}
