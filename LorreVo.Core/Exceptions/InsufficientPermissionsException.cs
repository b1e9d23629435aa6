/*
 * Exception that WebRequestService throws when the backend answers a request with 403 Forbidden.
 */
using System;

namespace LorreVo.Core.Exceptions
{
    public class InsufficientPermissionsException : Exception
    {
        public InsufficientPermissionsException()
        {
        }

        public InsufficientPermissionsException(string message)
            : base(message)
        {
        }
    }
}
