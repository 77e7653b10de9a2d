/*
 * Declares the login call, which POSTs the credential string as the body, with no token.
 */
using System.Threading.Tasks;
using Sydavex.Models;
using Refit;

namespace Sydavex
{
    public interface ISydavexAuthApi
    {
        [Post("/login")]
        Task<Access> Login([Body]string loginCredential);
    }
}
