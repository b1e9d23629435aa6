/*
 * Sizes and animates tag cells in an MvvmCross RecyclerView so that four tags fit across the
 * shorter screen side. OnCreateViewHolder stores the theme, power-save mode and API level in
 * protected fields, sets the cell width and wires a tap handler. OnBindViewHolder then uses those
 * fields to colour the label and sets the background height from the item's selection. A tap
 * animates the background height between the normal and arrow heights and the label colour between
 * two resource colours. The current state is judged from the background's present height.
 */
using Android.Animation;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.DroidX.RecyclerView;
using System.Linq;
using Xamarin.Essentials;
using LorreVo.Core.Constants;
using LorreVo.Core.Contracts.Primitives;

using Java.Lang;
using Math = System.Math;

namespace LorreVo.Droid.Adapters
{
    public class TagMvxRecyclerAdapter : MvxRecyclerAdapter
    {
        

        /// <summary>
        /// Number of tags that share the row width; each cell's width is the usable width divided
        /// by this.
        /// </summary>
        private const int _maxTags = 4;

        private readonly Context _context;

        /// <summary>
        /// These three fields are refreshed on every holder creation and read by SetLabelColors
        /// during binding, so they reflect conditions at the most recent creation, not at each
        /// bind.
        /// </summary>
        protected int currentSystemTheme;
        protected bool currentBatteryState;
        protected int currentAndroidVersion;
        protected PowerManager _powerManager;

        public TagMvxRecyclerAdapter(
            Context context,
            IMvxAndroidBindingContext bindingContext
,
            PowerManager powerManager
            )
            : base(bindingContext)
        {
            _context = context;
            _powerManager = powerManager;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            currentSystemTheme = (int)AppInfo.RequestedTheme;
            currentBatteryState = _powerManager.IsPowerSaveMode;
            currentAndroidVersion = int.Parse(Android.OS.Build.VERSION.Sdk);

            // Each holder gets its own binding context, sharing the adapter's inflater holder, so
            // bindings of different cells stay separate.
            var bindingContext = new MvxAndroidBindingContext(parent.Context, BindingContext.LayoutInflaterHolder);
            var itemView = InflateViewForHolder(parent, viewType, bindingContext);
            var itemViewParams = itemView.LayoutParameters;

            // GetDimension returns pixels as a float; the casts truncate them to whole pixels.
            var margin = (int)_context.Resources.GetDimension(Resource.Dimension.comp_tag_bottom_margin);
            var tagHorizontalMargin = (int)_context.Resources.GetDimension(Resource.Dimension.comp_tag_side_margin);
            var tagRVPadding = (int)_context.Resources.GetDimension(Resource.Dimension.tag_scrolling_wrap_padding);

            var displayWidth = _context.Resources.DisplayMetrics.WidthPixels;
            var displayHeight = _context.Resources.DisplayMetrics.HeightPixels;
            // Using the shorter side gives the same cell width in portrait and landscape.
            var shortestDimen = Math.Min(displayWidth, displayHeight);

            // Division runs before the last subtraction: with a shortest side of 1080, margin 16,
            // padding 8 and side margin 4, the width is (1080 - 32 - 16) / 4 - 8 = 258 - 8 = 250.
            itemViewParams.Width = (shortestDimen - (margin * 2) - (tagRVPadding * 2)) / _maxTags - tagHorizontalMargin * 2;
            itemView.LayoutParameters = itemViewParams;
            // The handler is attached once per created view and stays with it through recycling,
            // so binding does not attach it again.
            itemView.Click += ClickHandler;

            return new MvxRecyclerViewHolder(itemView, bindingContext);
        }

        // animate selection
        private void ClickHandler(object sender, System.EventArgs e)
        {
                if (sender is View view)
                {
                    ImageView tagBackground = view.FindViewById<ImageView>(Resource.Id.tag_img_background);
                    TextView tagLabel = view.FindViewById<TextView>(Resource.Id.tag_txt_label);
                    var tagActiveColor = new Color(ContextCompat.GetColor(Android.App.Application.Context, Resource.Color.comp_tag_active)); var tagNormalColor = new Color(ContextCompat.GetColor(Android.App.Application.Context, Resource.Color.comp_tag_bg_normal));
                    var initHeight = (int)_context.Resources.GetDimension(Resource.Dimension.comp_tag_height);
                    // Rounded rather than truncated, like the height OnBindViewHolder sets, so the
                    // equality check below recognises a height written there.
                    var maxHeight = Java.Lang.Math.Round(_context.Resources.GetDimension(Resource.Dimension.comp_tag_height_arrow));
                    // State is read from the view itself: a background exactly at the arrow height
                    // counts as active.
                    var tagPreviouslyActive = tagBackground.LayoutParameters.Height == maxHeight;

                    // The height animates from the current state's height to the other one, so
                    // repeated taps toggle.
                    var from = tagPreviouslyActive ? maxHeight : initHeight;
                    var to = tagPreviouslyActive ? initHeight : maxHeight;

                    var fromColor = tagPreviouslyActive ? tagNormalColor : tagActiveColor;
                    var toColor = tagPreviouslyActive ? tagActiveColor : tagNormalColor;

                    // The animator drives the label's TextColor property; ArgbEvaluator blends
                    // each colour channel separately instead of interpolating the packed integers.
                    var animator = ObjectAnimator.OfInt(tagLabel, "TextColor", new[] { (int)fromColor, (int)toColor });
                    animator.SetEvaluator(new ArgbEvaluator());

                    var animation = ValueAnimator.OfInt(new[] { from, to });
                    // Every frame writes the animated value into the background height and
                    // reassigns the params so the view is laid out again.
                    animation.Update += (object s, ValueAnimator.AnimatorUpdateEventArgs args) =>
                    {
                        var value = (Integer)animation.AnimatedValue;
                        var layoutParams = tagBackground.LayoutParameters;
                        layoutParams.Height = value.IntValue();
                        tagBackground.LayoutParameters = layoutParams;
                    };
                    // Both animations last 250 ms and start together, so colour and height change
                    // in step.
                    animator.SetDuration(250);
                    animator.Start();
                    animation.SetDuration(250);
                    animation.Start();
                }
            }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            base.OnBindViewHolder(holder, position);

            // ItemsSource must contain only TagInfo items, or the cast throws; the item at
            // position supplies the selection state.
            TagInfo.TagSelection selection = ItemsSource.Cast<TagInfo>().ElementAt(position).Selection;
            var selected = selection.IsSelected;

            TextView tagLabel = holder.ItemView.FindViewById<TextView>(Resource.Id.tag_txt_label);
            // Label colour is set on every bind from the fields captured at holder creation.
            SetLabelColors(tagLabel);

            // Every bound item gets the height of its state: the arrow height when selected, as a tap
            // leaves it, else the normal height, so recycled views show their own item's state.
            ImageView tagBackground = holder.ItemView.FindViewById<ImageView>(Resource.Id.tag_img_background);
            var layoutParams = tagBackground.LayoutParameters;
            layoutParams.Height = selected ? Java.Lang.Math.Round(_context.Resources.GetDimension(Resource.Dimension.comp_tag_height_arrow)) : (int)_context.Resources.GetDimension(Resource.Dimension.comp_tag_height);
            tagBackground.LayoutParameters = layoutParams;
        }

        private void SetLabelColors(TextView tagLabel)
        {
            // White text when the app theme is dark, or when power save is on at or below the API
            // level in AppConstants; black otherwise.
            if (
                            (currentSystemTheme == (int)AppTheme.Dark)
                            ||
                            (currentAndroidVersion <= AppConstants.BatterySaverDarkThemeMaxApiLevel && currentBatteryState == true)
                    )
            {


                tagLabel.SetTextColor(Color.White);
            }
            else
            {
                tagLabel.SetTextColor(Color.Black);
            }

        }
    }
}
