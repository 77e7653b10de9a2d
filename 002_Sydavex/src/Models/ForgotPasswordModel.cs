/*
 * The email sent to request a password reset, and the reply, which adds a nullable success flag
 * and a message to the inherited error fields.
 */
using System;

namespace Sydavex.Models
{
   public class ForgotPasswordModel
    {
        public string Email { get; set; }
    }

    public class ForgotPasswordResponse :  ViewModels.ErrorResponseViewModel
    {
        public Nullable<bool> IsSuccess { get; set; }
        public string Message { get; set; }
    }
}
