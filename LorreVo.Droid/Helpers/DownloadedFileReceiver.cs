/*
 * Handles a DownloadManager completion broadcast: it reads the download id from the intent,
 * queries the DownloadManager for that download's local file, shows a long toast with the file's
 * name, and then unregisters itself from the activity it was given. Because of that last step it
 * reacts to one completion broadcast only, and that activity must be the one it was registered
 * with.
 */
using System;
using System.IO;
using Android.App;
using Android.Widget;
using Android.Content;
using LorreVo.Core;

namespace LorreVo.Droid.Helpers
{
    /// <summary> Receives Broadcasts notifying when the file is downloaded. </summary>
    public class DownloadedFileReceiver : BroadcastReceiver
    {
        private readonly DownloadManager _downloadManager;
        private readonly string _fileName;
        private readonly Activity _activity;

        public DownloadedFileReceiver(Activity activity, DownloadManager downloadManager, string fileName)
        {
            _downloadManager = downloadManager;
            _activity = activity;
            _fileName = fileName;
        }

        /// <summary>
        /// Broadcasts with any other action are ignored and leave the receiver registered.
        /// </summary>
        public override void OnReceive(Context context, Intent intent)
        {
            var action = intent.Action;
            // If our file has finished downloading then create the resulting intent
            if ("android.intent.action.DOWNLOAD_COMPLETE".Equals(action, StringComparison.OrdinalIgnoreCase))
            {
                long downloadId = intent.GetLongExtra("extra_download_id", 0);

                string mimeTypeString = _downloadManager.GetMimeTypeForDownloadedFile(downloadId);
                // Querying the downloadmanager
                Android.Database.ICursor downloadedFileCursor = _downloadManager.InvokeQuery(new DownloadManager.Query()
                    .SetFilterById(new long[] { downloadId }));
                // MoveToFirst is false when the query returns no row for this id; the cursor is
                // still closed and the receiver unregistered below.
                if (downloadedFileCursor.MoveToFirst())
                {
                    string downloadedFileLocation = downloadedFileCursor.GetString(downloadedFileCursor.GetColumnIndex("local_uri"));
                    // A failed or cancelled download has no local file, and nothing to announce.
                    if (downloadedFileLocation != null)
                    {
                        downloadedFileLocation = downloadedFileLocation.Replace("file://", "");

                        var fileName = Path.GetFileName(downloadedFileLocation);

                        Toast.MakeText(context, string.Format(Resources.FileDownloaded, fileName), ToastLength.Long).Show();
                    }
                }
                downloadedFileCursor.Close();
                _activity.UnregisterReceiver(this);
            }
        }
    }
}
