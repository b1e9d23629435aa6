/*
 * Exception that WebRequestService throws when a POST gets a 500 response.
 */
using System;

namespace LorreVo.Core.Exceptions
{
    public class InternalServerException : Exception
    {
        public InternalServerException()
        {
        }
    }
}
