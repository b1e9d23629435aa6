/*
 * Carries a login request's session-timeout flag, error text and credentials-login flag; only
 * SessionTimeout can change after construction.
 */
namespace LorreVo.Core.Models
{
    public class LoginParams
    {
        public bool SessionTimeout { get; set; }

        public string ErrorMessage { get; }

        public bool ShouldLoginWithCredentials { get; }

        public LoginParams(bool sessionTimeout, string errorMessage, bool shouldLoginWithCredentials)
        {
            SessionTimeout = sessionTimeout;
            ErrorMessage = errorMessage;
            ShouldLoginWithCredentials = shouldLoginWithCredentials;
        }
    }
}
