/*
 * Adjusts an error view to the orientation in a new configuration: portrait shows the image and
 * gives the button a bottom margin from a dimension resource, while landscape hides the image and
 * sets that margin to zero.
 */
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;

namespace LorreVo.Droid.Helpers
{
    /// <summary>
    /// The class where we manage rotation for error view e.g. related to imageView and the button margin.
    /// </summary>
    public static class ErrorViewRotationHelper
    {
        public static void ReloadErrorView(Context context, Android.Content.Res.Configuration newConfig, AppCompatImageView img, Button button)
        {
            // Any orientation other than portrait or landscape leaves both views unchanged.
            if (newConfig.Orientation == Android.Content.Res.Orientation.Portrait)
            {
                img.Visibility = ViewStates.Visible;
                // The cast requires the button to sit in a LinearLayout; the left, top and right
                // margins are kept, and assigning the parameters back applies the change.
                var param = button.LayoutParameters as LinearLayout.LayoutParams;
                var buttonMarginForPortrait = context.Resources.GetDimension(Resource.Dimension.errorView_AppCompatbtn_paddingBottom);
                param.SetMargins(param.LeftMargin, param.TopMargin, param.RightMargin, (int)buttonMarginForPortrait);
                button.LayoutParameters = param;
            }
            else if (newConfig.Orientation == Android.Content.Res.Orientation.Landscape)
            {
                img.Visibility = ViewStates.Gone;
                var param = button.LayoutParameters as LinearLayout.LayoutParams;
                param.SetMargins(param.LeftMargin, param.TopMargin, param.RightMargin, 0);
                button.LayoutParameters = param;
            }
        }
    }
}
