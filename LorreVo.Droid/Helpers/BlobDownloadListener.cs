using Android.Webkit;
using System;

namespace LorreVo.Droid.Helpers
{
    /// <summary>
    /// The listener for downloading a blob file.
    /// </summary>
    public class BlobDownloadListener : Java.Lang.Object, IDownloadListener
    {
        private readonly WebView _webView;

        /// <summary>
        /// Initializes a new instance of the <see cref="BlobDownloadListener"/> class.
        /// </summary>
        /// <param name="webView">The web view.</param>
        public BlobDownloadListener(WebView webView)
        {
            _webView = webView;
        }

        /// <summary>
        /// Triggered when the download has started.
        /// </summary>
        /// <param name="url">The destination URL.</param>
        /// <param name="userAgent">The user agent.</param>
        /// <param name="contentDisposition">The content disposition.</param>
        /// <param name="mimetype">The mimetype.</param>
        /// <param name="contentLength">The content length.</param>
        public void OnDownloadStart(string url, string userAgent, string contentDisposition, string mimetype, long contentLength)
        {
            // Blob URLs can only be read by the page that created them, so the file is fetched by
            // script inside the web view rather than handed to a downloader. A null url throws
            // here.
            if (url.StartsWith("blob"))
            {
                // JSONObject.Quote escapes the URL into a JavaScript string literal, so quotes in
                // it cannot break the script. Only a 200 response is passed on, as a base64 data
                // URL, to the object registered on the web view as "Android". Any other status
                // does nothing.
                string javaScript = $"javascript: var xhr = new XMLHttpRequest();" +
                    $"xhr.open('GET', {Org.Json.JSONObject.Quote(url)}, true);" +
                    $"xhr.setRequestHeader('Content-type','application/pdf');" +
                    "xhr.responseType = 'blob';" +
                    "xhr.onload = function(e) {" +
                    "    if (this.status == 200) {" +
                    "        var blobPdf = this.response;" +
                    "        var reader = new FileReader();" +
                    "        reader.readAsDataURL(blobPdf);" +
                    "        reader.onloadend = function() {" +
                    "            base64data = reader.result;" +
                    "            Android.GetBase64FromBlobData(base64data);" +
                    "        }" +
                    "    }" +
                    "};" +
                    "xhr.send();";
                _webView.EvaluateJavascript(javaScript, new JavascriptResult());
            }
            else
            {
                // Non-blob downloads are only logged to the page console, and no file is fetched.
                _webView.EvaluateJavascript("javascript: console.log('It is not a Blob URL');", new JavascriptResult());
            }
        }
    }
}
