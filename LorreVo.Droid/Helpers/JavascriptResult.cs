using Android.Webkit;
using System.Threading.Tasks;

namespace LorreVo.Droid.Helpers
{
    /// <summary>
    /// The Javascript result class for accepting value from Javascript.
    /// </summary>
    public partial class JavascriptResult : Java.Lang.Object, IValueCallback
    {
        private TaskCompletionSource<string> _source;

        /// <summary>
        /// Gets the Javascript result.
        /// </summary>
        public Task<string> JsResult => _source.Task;

        /// <summary>
        /// Initializes a new instance of the <see cref="JavascriptResult"/> class.
        /// </summary>
        public JavascriptResult()
        {
            _source = new TaskCompletionSource<string>();
        }

        /// <summary>
        /// Completes the Javascript result with the value.
        /// </summary>
        public void OnReceiveValue(Java.Lang.Object value) => _source.TrySetResult(value?.ToString());
    }
}
