/*
 * Outcome of a login attempt: a success flag that can be changed later, plus an error text fixed
 * at construction and null by default.
 */
namespace LorreVo.Core.Models
{
    public class LoginResult
    {
        public bool Succeeded { get; set; }

        public string ErrorMessage { get; }

        public LoginResult(bool succeeded, string errorMessage = null)
        {
            Succeeded = succeeded;
            ErrorMessage = errorMessage;
        }
    }
}
