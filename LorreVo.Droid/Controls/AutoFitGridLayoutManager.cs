/*
 * Grid layout manager that works out its column count from the available space before each layout
 * pass. It divides the content extent along the scroll axis by the given column width. The count
 * is capped at two columns in portrait on phones, three in portrait on tablets and four in any
 * other orientation, and never drops below one.
 */
using Android.App;
using AndroidX.RecyclerView.Widget;
using Xamarin.Essentials;
using Math = System.Math;

namespace LorreVo.Droid.Controls
{
    public class AutoFitGridLayoutManager : GridLayoutManager
    {
        private readonly Activity _activity;
        private readonly int _columnWidth;

        /// <summary>
        /// The span count of 1 passed to the base is only a placeholder; the first layout pass
        /// replaces it.
        /// </summary>
        public AutoFitGridLayoutManager(Activity activity, int columnWidth) : base(activity, 1)
        {
            _columnWidth = columnWidth;
            _activity = activity;
        }

        public override void OnLayoutChildren(RecyclerView.Recycler recycler, RecyclerView.State state)
        {
            int dataLayoutSize;
            if (Orientation == RecyclerView.Vertical)
            {
                dataLayoutSize = Width - PaddingRight - PaddingLeft;
            }
            else
            {
                dataLayoutSize = Height - PaddingTop - PaddingBottom;
            }

            // For example, 1000 px of content with 300 px columns gives 3, which a phone in
            // portrait then caps at 2.
            int spanCount = Math.Max(1, dataLayoutSize / _columnWidth);
            int portraitMaxSpanCount = DeviceInfo.Idiom == DeviceIdiom.Tablet ? 3 : 2;
            spanCount = Math.Min(spanCount, _activity.Resources.Configuration.Orientation == Android.Content.Res.Orientation.Portrait ? portraitMaxSpanCount : 4);
            spanCount = Math.Max(1, spanCount); // at least 1 column
            SpanCount = spanCount;

            base.OnLayoutChildren(recycler, state);
        }
    }
}
