/*
 * Thrown by WebRequestService in place of a failed request's exception when the device is offline,
 * keeping that exception's message.
 */
using System;

namespace LorreVo.Core.Exceptions
{
    public class NoInternetConnectionException : Exception
    {
        public NoInternetConnectionException()
        {
        }

        public NoInternetConnectionException(string message)
            : base(message)
        {
        }
    }
}
