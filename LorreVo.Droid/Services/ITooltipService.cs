/*
 * Contract for showing tooltips anchored to views in an activity's layout and for hiding those
 * shown since the last reset.
 */
using Android.App;

namespace LorreVo.Droid.Services
{
    public interface ITooltipService
    {
        void InitializeTooltips();

        void ShowTooltip(Activity activity, int rootLayoutId, int anchorViewResourceId, string text, int position = 0, int alignment = 0, int offsetX = 0, int yOffset = 0);

        void HideTooltips();
    }
}
