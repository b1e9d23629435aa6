/*
 * Hands email composing to whichever app the user picks from a system chooser. SendFile attaches a
 * file through a FileProvider content URI, while SendMail sends text only. Both start the chooser
 * from the application context and return a completed task at once, so callers learn nothing of
 * whether mail was sent.
 */
using System.Threading.Tasks;
using LorreVo.Core.Contracts.Services;

namespace LorreVo.Droid.Services
{
    public class MailService : IMailService
    {
        public Task SendFile(string address, string subject, string message, string filePath, string mimeType)
        {
            // The authority is the package name followed by .fileprovider and must match a
            // FileProvider declared for the app, or the URI cannot be built; the file must also
            // lie in a path that provider exposes.
            var fileUri = AndroidX.Core.Content.FileProvider.GetUriForFile(Android.App.Application.Context, Android.App.Application.Context.PackageName + ".fileprovider", new Java.IO.File(filePath));

            var email = new Android.Content.Intent(Android.Content.Intent.ActionSend)
                       .AddFlags(Android.Content.ActivityFlags.NewTask | Android.Content.ActivityFlags.GrantReadUriPermission)
                       .SetType(mimeType)
                       .PutExtra(Android.Content.Intent.ExtraEmail, new[] { address })
                       .PutExtra(Android.Content.Intent.ExtraSubject, subject)
                       .PutExtra(Android.Content.Intent.ExtraStream, fileUri)
                       .PutExtra(Android.Content.Intent.ExtraText, message);

            var intent = Android.Content.Intent.CreateChooser(email, "Sending email...");

            // Flags go on the chooser too, because the chooser is what gets started: NewTask since
            // the start comes from a non-activity context, and the read grant so the chosen app
            // can open the attachment.
            intent.AddFlags(Android.Content.ActivityFlags.NewTask | Android.Content.ActivityFlags.GrantReadUriPermission);
            Android.App.Application.Context.StartActivity(intent);

            return Task.CompletedTask;
        }

        public Task SendMail(string address, string subject, string message)
        {
            var email = new Android.Content.Intent(Android.Content.Intent.ActionSend)
                       .AddFlags(Android.Content.ActivityFlags.NewTask)
                       .SetType("plain/text")
                       .PutExtra(Android.Content.Intent.ExtraEmail, new[] { address })
                       .PutExtra(Android.Content.Intent.ExtraSubject, subject)
                       .PutExtra(Android.Content.Intent.ExtraText, message);

            var intent = Android.Content.Intent.CreateChooser(email, "Sending email...");

            intent.AddFlags(Android.Content.ActivityFlags.NewTask);
            Android.App.Application.Context.StartActivity(intent);

            return Task.CompletedTask;
        }
    }
}
