using Android.App;
using Android.Graphics;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using MvvmCross.DroidX.RecyclerView;
using LorreVo.Core.Constants;
using LorreVo.Droid.Controls;
using LorreVo.Droid.Views;

namespace LorreVo.Droid.Helpers
{
    /// <summary>
    /// The recycler view manager class.
    /// </summary>
    public class RecyclerViewManager
    {
        private static bool _isListView;
        private readonly MvxRecyclerView _recyclerView;
        private readonly Activity _activity;
        private readonly ImageButton _switchButton;
        private FrameLayout _frameLayout;
        private readonly int _panelLayoutItemTemplateId;
        private readonly int _listLayoutItemTemplateId;
        private LinearLayout _linearLayout;

        /// <summary>
        /// Initializes a new instance of the <see cref="RecyclerViewManager"/> class.
        /// </summary>
        /// <param name="recyclerViewId">The recycler view id.</param>
        /// <param name="activity">The base activity.</param>
        /// <param name="switchButtonId">The switch button id.</param>
        /// <param name="panelLayoutItemTemplateId">The panel layout Item template identifier.</param>
        /// <param name="listLayoutItemTemplateId">The list layout Item template identifier.</param>
        public RecyclerViewManager(int recyclerViewId, IBaseActivity activity, int switchButtonId, int panelLayoutItemTemplateId, int listLayoutItemTemplateId)
        {
            _activity = activity.Activity;
            _recyclerView = _activity.FindViewById<MvxRecyclerView>(recyclerViewId);
            _frameLayout = _activity.FindViewById<FrameLayout>(Resource.Id.applications_progressLayout);
            _linearLayout = _activity.FindViewById<LinearLayout>(Resource.Id.spinnerLayout);
            _recyclerView.NestedScrollingEnabled = false;
            _switchButton = _activity.FindViewById<ImageButton>(switchButtonId);
            _switchButton.Click += (sender, e) => Toggle();
            _switchButton.Enabled = true;
            activity.Resumed += Refresh;
            _panelLayoutItemTemplateId = panelLayoutItemTemplateId;
            _listLayoutItemTemplateId = listLayoutItemTemplateId;
            Refresh();
        }

        /// <summary>
        /// Toggles the recycler view layout manager in the recycler view.
        /// </summary>
        public void Toggle()
        {
            _isListView = !_isListView;
            Refresh();
        }

        /// <summary>
        /// Refreshes applications list with the new layout manager setting.
        /// </summary>
        private void Refresh()
        {
            if (_isListView)
            {
                _switchButton.SetImageDrawable(_activity.GetDrawable(Resource.Drawable.list_view));
                _recyclerView.SetLayoutManager(new GridLayoutManager(_activity, 1));
                _recyclerView.ItemTemplateId = _listLayoutItemTemplateId;
            }
            else
            {
                _switchButton.SetImageDrawable(_activity.GetDrawable(Resource.Drawable.grid_view));
                int minWidth = _activity.Resources.GetDimensionPixelSize(Resource.Dimension.recyclerview_item_minWidth);
                _recyclerView.SetLayoutManager(new AutoFitGridLayoutManager(_activity, minWidth));
                _recyclerView.ItemTemplateId = _panelLayoutItemTemplateId;
            }
        }

        /// <summary>
        /// Sets the dark theme colors from the themeId.
        /// </summary>
        /// <param name="themeId">The theme identifier.</param>
        public void SetDarkTheme(int themeId)
        {
            if (themeId == SystemThemes.Dark)
            {
                _recyclerView.SetBackgroundColor(Color.Black);
                _linearLayout.SetBackgroundColor(Color.Black);
            }
            else
            {
                _recyclerView.SetBackgroundColor(Color.ParseColor("#f5f5f5"));
                _linearLayout.SetBackgroundColor(Color.ParseColor("#f5f5f5"));
            }
        }
    }
}
