/*
 * Receives a data URL from page script, decodes its base64 payload and saves the bytes as a CSV
 * file in the app cache, then passes a FileProvider content URI for that file to the callback
 * given at construction. The script injected by BlobDownloadListener calls GetBase64FromBlobData
 * with a FileReader result. Every call writes to the same file name.
 */
using System;
using System.IO;
using System.Security;
using System.Threading.Tasks;
using Android.Content;
using Android.Webkit;
using AndroidX.Core.Content;
using Java.Interop;
using LoggingServices;
using LorreVo.Core.Helpers;
using File = Java.IO.File;

namespace LorreVo.Droid.Helpers
{
    /// <summary>
    /// Javascript interface class.
    /// </summary>
    public class JSInterface : Java.Lang.Object
    {
        private static readonly ILogContext LogContext = LorreVo.Core.Helpers.LogHelper.CreateContext(typeof(JSInterface));

        private static readonly string _sharedCsvFilesPath = "csv_files";
        private static readonly string _authoritySuffix = ".fileprovider";
        private readonly Context _context;
        private Action<Android.Net.Uri> _action;

        /// <summary>
        /// Initializes a new instance of the <see cref="JSInterface"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="actionOnDownload">The action on blob download.</param>
        public JSInterface(Context context, Action<Android.Net.Uri> actionOnDownload)
        {
            _context = context;
            _action = actionOnDownload;
        }

        /// <summary>
        /// Gets the base64 from blob data.
        /// </summary>
        /// <param name="base64Data">The base64 data.</param>
        [JavascriptInterface]
        [Export]
        public void GetBase64FromBlobData(string base64Data)
        {
            // Everything after the first comma is the payload, so "data:text/csv;base64,AAAA"
            // yields "AAAA"; with no comma, IndexOf gives -1 and the whole string is decoded.
            string base64Payload = base64Data.Substring(base64Data.IndexOf(',') + 1);
            var data = System.Convert.FromBase64String(base64Payload);
            ShareData(data);
        }
        private async void ShareData(byte[] data)
        {
            LogContext.Trace();
            try
            {
                const string fileName = "rapport.csv";
                var cachePath = new File(_context.ApplicationContext.CacheDir, _sharedCsvFilesPath);
                cachePath.Mkdirs();
                using (var memoryStream = new MemoryStream())
                {
                    memoryStream.Write(data, 0, data.Length);
                    // Writing left the position at the end, so without this rewind CopyToAsync
                    // would copy nothing.
                    memoryStream.Position = 0;

                    // FileMode.Create truncates any existing file, so each export replaces the
                    // previous one.
                    using (var fileStream = new FileStream(System.IO.Path.Combine(cachePath.AbsolutePath, fileName), FileMode.Create))
                    {
                        await memoryStream.CopyToAsync(fileStream).ConfigureAwait(false);
                        Console.WriteLine("File: " + fileName + " has been saved under: " + cachePath.AbsolutePath);
                    }
                }

                var csvFile = new File(cachePath, fileName);
                // The authority is the package name plus the suffix, and it has to match a
                // provider declared for the app or GetUriForFile fails.
                var fileProviderUri = FileProvider.GetUriForFile(_context.ApplicationContext, _context.ApplicationContext.PackageName + _authoritySuffix, csvFile);
                _action(fileProviderUri);
            }
            catch (IOException ex)
            {
                // These failures are logged and swallowed, and the callback is not invoked for
                // them.
                LogContext.HandledException(ex);
            }
            catch (ObjectDisposedException ex)
            {
                LogContext.HandledException(ex);
            }
            catch(SecurityException ex)
            {
                LogContext.HandledException(ex);
            }
        }
    }
}
