/*
 * Hands images, files, PDFs and links to other apps through Android intents shown in a system
 * chooser. Each method builds its intent from the given content URI and starts the chooser from
 * the caller's context. When no app can take the intent, an alert with the shared error text is
 * shown instead. ShareUrl catches every exception, not only a missing activity.
 */
using System;
using Acr.UserDialogs;
using Android.App;
using Android.Content;
using Android.Database;
using Android.Net;
using Android.Provider;
using Android.Webkit;
using AndroidX.Core.App;
using LorreVo.Core;

namespace LorreVo.Droid.Services
{
    public class SharingService : ISharingService
    {
        private readonly IUserDialogs _userDialogs;

        public SharingService(IUserDialogs userDialogs)
        {
            _userDialogs = userDialogs;
        }

        public void ShareImage(Context context, global::Android.Net.Uri contentUri)
        {
            try
            {
                Intent shareIntent = new Intent(Intent.ActionSend);
                shareIntent.AddFlags(ActivityFlags.GrantReadUriPermission);
                // The MIME type is asked of the content provider that owns the URI; SetDataAndType
                // also places the URI in the intent data, next to the stream extra.
                string mimeType = context.ContentResolver.GetType(contentUri);
                shareIntent.SetDataAndType(contentUri, mimeType);
                
                shareIntent.PutExtra(Intent.ExtraStream, contentUri);
                context.StartActivity(Intent.CreateChooser(shareIntent,Resources.ShareTitle));;
            }
            catch (ActivityNotFoundException)
            {
                _userDialogs.Alert(Resources.ShareError);
            }
        }
        
        public void ShareFile(Context context, global::Android.Net.Uri contentUri)
        {
            try
            {
                Intent shareIntent = new Intent(Intent.ActionSend);
                shareIntent.AddFlags(ActivityFlags.GrantReadUriPermission);
                string mimeType = context.ContentResolver.GetType(contentUri);
                // Unlike ShareImage, only the type is set, so the URI reaches the receiving app
                // solely through the stream extra.
                shareIntent.SetType(mimeType);
                
                shareIntent.PutExtra(Intent.ExtraStream, contentUri);
                context.StartActivity(Intent.CreateChooser(shareIntent,Resources.ShareTitle));
            }
            catch (ActivityNotFoundException)
            {
                _userDialogs.Alert(Resources.ShareError);
            }
        }

        public void OpenPdfFile(Context context, global::Android.Net.Uri contentUri)
        {
            try
            {
                Intent openIntent = new Intent(Intent.ActionView);
                openIntent.AddFlags(ActivityFlags.GrantReadUriPermission);
                // The type is fixed to PDF rather than looked up from the provider.
                openIntent.SetDataAndType(contentUri,"application/pdf");
                context.StartActivity(Intent.CreateChooser(openIntent, Resources.ShareTitle));
            }
            catch (ActivityNotFoundException)
            {
                _userDialogs.Alert(Resources.ShareError);
            }
        }

        public void ShareUrl(Context context, global::Android.Net.Uri contentUri)
        {
            try
            {
                // The context is cast with "as", so a context that is not an Activity becomes null
                // here; the link is sent as its plain-text string form.
                ShareCompat.IntentBuilder.From(context as Activity)
                .SetType("text/plain")
                .SetChooserTitle(Resources.ShareTitle)
                .SetText(contentUri.ToString())
                .StartChooser();
            }
            catch (Exception)
            {
                _userDialogs.Alert(Resources.ShareError);
            }
        }
    }
}
