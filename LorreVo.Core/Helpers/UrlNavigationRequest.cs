/*
 * Holds a single pending navigation URL and raises an event when one is set. Reading the value
 * consumes it, so each request is handled once.
 */
using System;

namespace LorreVo.Core.Helpers
{
    public static class UrlNavigationRequest
    {
        private static string _urlNavigationRequestString;

        public static event Action OnUrlNavigationRequest;

        public static string UrlNavigationRequestString
        {
            get
            {
                var urlNavigationRequestString = _urlNavigationRequestString;

                _urlNavigationRequestString = null;

                return urlNavigationRequestString;
            }
            set
            {
                _urlNavigationRequestString = value;

                // The event fires even when null is assigned; handlers read the property to take
                // the URL.
                OnUrlNavigationRequest?.Invoke();
            }
        }

        public static bool IsPending => _urlNavigationRequestString != null;
    }
}
