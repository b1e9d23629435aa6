/*
 * Extension helpers: one strips AggregateException layers to reach the underlying error, the other
 * checks a user-entered report message and returns a validity flag with a resource error text.
 */
using System;
using System.Linq;
using LorreVo.Core.Exceptions;

namespace LorreVo.Core.Helpers
{
    public static class Extensions
    {
        public static Exception UnwrapException(this Exception exception)
        {
            Exception unwrappedException = exception;

            // Follows InnerException, which for an AggregateException is its first inner
            // exception. A null input, or an AggregateException with no inner exception, ends with
            // null.
            while (unwrappedException is AggregateException)
            {
                unwrappedException = unwrappedException.InnerException;
            }

            return unwrappedException;
        }

        public static (bool isValid, string errorMessage) ValidateMessage(this string message)
        {
            // The checks run in this order, so a 1200-character message containing '<' reports
            // MessageIsTooLong rather than the character error. The unedited placeholder texts
            // count as empty.
            if (string.IsNullOrWhiteSpace(message) || message == Resources.ContactUsInputPlaceholder || message == Resources.ReportBugInputPlaceholder)
            {
                return (false, Resources.MessageCannotBeEmpty);
            }

            if (message.Length > Constants.LimitOfCharactersInReportMessage)
            {
                return (false, Resources.MessageIsTooLong);
            }

            var forbiddenChars = new[] { '<', '>', '/', '|', '\\' };
            if (message.Any(character => forbiddenChars.Contains(character)))
            {
                return (false, Resources.MessageContainsInappropriateChars);
            }

            // On success the error message is null.
            return (true, default);
        }
    }
}
