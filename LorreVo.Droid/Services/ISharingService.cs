using Android.Content;
using Android.Net;

namespace LorreVo.Droid.Services
{
    /// <summary>
    /// Class that provides an implementation of sharing using native actions.
    /// </summary>
    public interface ISharingService
    {
        /// <summary>
        /// contentUri is the Android URI, not System.Uri.
        /// </summary>
        void ShareImage(Context context, Uri contentUri);

        void ShareUrl(Context context, Uri contentUri);

        void ShareFile(Context context, Uri contentUri);

        /// <summary>
        /// Opens the file instead of sharing it.
        /// </summary>
        void OpenPdfFile(Android.Content.Context context, Android.Net.Uri contentUri);
    }
}
