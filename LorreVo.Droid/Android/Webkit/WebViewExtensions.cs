/*
 * Captures the whole content of a WebView as a PNG in the app's cache, not just the part on
 * screen, and returns a content URI for it through FileProvider. ToPng drives the flow.
 * RenderWebViewToBitmap lays the view out at its full content size, draws it onto a bitmap and
 * then puts back the earlier bounds. SaveImage writes that bitmap and builds the URI. Every call
 * writes to the same cache path, so a URI from an earlier call reads the newest image. Failures in
 * either step are logged and give null.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.Views;
using Java.IO;
using LoggingServices;
using LorreVo.Core.Helpers;
using AndroidX.Core.Content;

namespace Android.Webkit
{
    public static class WebViewExtensions
    {
        static readonly ILogContext LogContext = LogHelper.CreateContext(typeof(WebViewExtensions));

        private const string _sharedImagesPath = "images";
        private const string _sharedImageName = "image.png";
        /// <summary>
        /// Appended to the package name to form the FileProvider authority, e.g. package "a.b"
        /// gives "a.b.fileprovider"; GetUriForFile resolves the provider through this authority.
        /// </summary>
        private const string _authoritySuffix = ".fileprovider";

        /// <summary>
        /// Returns null when rendering or saving fails; the caller never gets an exception from
        /// here.
        /// </summary>
        public static Android.Net.Uri? ToPng(this WebView webView, Context context)
        {
            LogContext.Trace();

            try
            {
                var bitmap = RenderWebViewToBitmap(webView);
                try
                {
                    return SaveImage(bitmap, context);
                }
                finally
                {
                    // The full-page bitmap's memory is freed once it is saved.
                    bitmap.Recycle();
                }
            }
            catch (Exception ex)
            {
                LogContext.HandledException(ex);
                return default;
            }
        }

        /// <summary>
        /// Unspecified measure specs in both directions let the WebView report its full content
        /// size instead of its on-screen size. If that measures 1080 by 6000, the bitmap is
        /// 1080x6000 at 4 bytes per pixel, about 26 MB.
        /// </summary>
        private static Bitmap RenderWebViewToBitmap(WebView webView)
        {
            LogContext.Trace();

            // The on-screen size is read first because the Measure call below replaces
            // MeasuredWidth and MeasuredHeight.
            var originalWebWidth = webView.MeasuredWidth;
            var originalWebHeight = webView.MeasuredHeight;

            webView.Measure(View.MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified), View.MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified));
            webView.Layout(0, 0, webView.MeasuredWidth, webView.MeasuredHeight);

            var bitmap = Bitmap.CreateBitmap(webView.MeasuredWidth, webView.MeasuredHeight, Bitmap.Config.Argb8888);
            var canvas = new Canvas(bitmap);
            webView.Draw(canvas);

            // Puts the view back to its earlier bounds after drawing, so the on-screen layout does
            // not keep the full-content size.
            webView.Layout(0, 0, originalWebWidth, originalWebHeight);
            return bitmap;
        }

        /// <summary>
        /// The catches below log I/O, path and security errors and fall through to return null; any
        /// other exception type propagates to the catch in ToPng.
        /// </summary>
        private static Android.Net.Uri? SaveImage(Bitmap bitmap, Context context)
        {
            try
            {
                var cachePath = new Java.IO.File(context.CacheDir, _sharedImagesPath);
                // Mkdirs also succeeds as a no-op when the folder already exists; its result is
                // not checked, so a failure shows up as an exception when the stream is opened.
                cachePath.Mkdirs();

                using (var stream = new FileStream(System.IO.Path.Combine(cachePath.AbsolutePath, _sharedImageName), FileMode.Create))
                {
                    // PNG is lossless, so the quality argument of 100 has no effect on the output.
                    bitmap.Compress(Bitmap.CompressFormat.Png, 100, stream);
                }

                // Same path the stream wrote to, rebuilt as a Java File because FileProvider takes
                // one.
                var imageFile = new Java.IO.File(cachePath, _sharedImageName);
                return FileProvider.GetUriForFile(context, context.PackageName + _authoritySuffix, imageFile);
            }
            catch (DirectoryNotFoundException ex)
            {
                LogContext.HandledException(ex);
            }
            catch (PathTooLongException ex)
            {
                LogContext.HandledException(ex);
            }
            catch (Java.IO.FileNotFoundException ex)
            {
                LogContext.HandledException(ex);
            }
            catch (Java.IO.IOException ex)
            {
                LogContext.HandledException(ex);
            }
            catch (System.Security.SecurityException ex)
            {
                LogContext.HandledException(ex);
            }
            catch (System.IO.FileNotFoundException ex)
            {
                LogContext.HandledException(ex);
            }
            catch (System.IO.IOException ex)
            {
                LogContext.HandledException(ex);
            }
            return default;
        }
    }
}
