/*
 * Shows tooltips through the ToolTipsManager library and tracks them by anchor view id so they can
 * be hidden together. ShowTooltip builds each tooltip at the smaller font size with a translucent
 * theme color and shows it through one shared manager. It then shrinks and re-pads the shown view
 * to fit and records the anchor id. HideTooltips looks those ids up in the most recently used
 * activity, dismisses each anchor's tooltip and empties the list. InitializeTooltips empties the
 * list without dismissing anything.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using Com.Tomergoldst.Tooltips;

namespace LorreVo.Droid.Services
{
    public class TooltipService : ITooltipService
    {
        private const int _defaultFontSize = 14;
        private const int _newFontSize = 12;
        /// <summary>
        /// Alpha out of 255: 230 leaves the background about 90% opaque.
        /// </summary>
        private const byte _backgroundAlpha = 230;

        /// <summary>
        /// Holds anchor view ids, not tooltip views; an id shown twice is stored twice and
        /// dismissed twice.
        /// </summary>
        private List<int> _tooltips = new List<int>();

        /// <summary>
        /// Only the last activity passed to ShowTooltip is kept, and HideTooltips looks up every
        /// stored id in that one.
        /// </summary>
        private Activity _activity;
        private ToolTipsManager _tooltipManager;

        public void ShowTooltip(Activity activity, int rootLayoutId, int anchorViewResourceId, string text, int position = 0, int alignment = 0, int offsetX = 0, int yOffset = 0)
        {
            _activity = activity;

            if (_tooltipManager == null)
            {
                _tooltipManager = new ToolTipsManager();
            }

            var rootView = activity.FindViewById<ViewGroup>(rootLayoutId);
            var anchorView = activity.FindViewById<View>(anchorViewResourceId);

            var color = ContextCompat.GetColor(activity, Resource.Color.periwinkle_blue);
            var backgroundColor = new Color(color);

            var toolTipBuilder = new ToolTip.Builder(
                                    activity,
                                    anchorView,
                                    rootView,
                                    text,
                                    position);

            // Alpha is set after the theme color is read, overriding whatever alpha the color
            // resource had.
            backgroundColor.A = _backgroundAlpha;

            toolTipBuilder.SetBackgroundColor((int)backgroundColor);
            toolTipBuilder.SetOffsetX(offsetX);
            toolTipBuilder.SetOffsetY(yOffset);
            toolTipBuilder.SetAlign(alignment);
            toolTipBuilder.SetTextSize(_newFontSize);

            var toolTip = toolTipBuilder.Build();

            var tooltipView = _tooltipManager.Show(toolTip);

            // Needed for changed size from 14 to 12
            float scale = (float)_newFontSize / _defaultFontSize;

            // Scale is 12 / 14 ≈ 0.857, so a tooltip measured at 280 px wide becomes 240 px, a 40
            // px shrink.
            ScaleTooltip(activity, position, alignment, tooltipView, scale);

            _tooltips.Add(anchorViewResourceId);
        }

        public void InitializeTooltips()
        {
            // Forgets tracked ids without dismissing; tooltips still on screen can then no longer
            // be hidden by HideTooltips.
            _tooltips.Clear();
        }

        public void HideTooltips()
        {
            if (_tooltipManager == null || _activity == null)
            {
                return;
            }

            _tooltips.ForEach(s =>
            {
                var anchorView = _activity.FindViewById<View>(s);

                if (anchorView != null)
                {
                    _tooltipManager.FindAndDismiss(anchorView);
                }
            });

            _tooltips.Clear();
        }

        private static void ScaleTooltip(Activity activity, int position, int alignment, View tooltipView, float scale)
        {
            if (tooltipView is TextView textView)
            {
                float newWidth = textView.MeasuredWidth * scale;
                float translation = textView.MeasuredWidth - newWidth;

                var displayMetrics = activity.Resources.DisplayMetrics;

                // Arrow and padding sizes in dp turned into pixels: at density 2 the arrow is 16
                // px high and 10 px wide, and padding is 24 px horizontally and 12 px vertically.
                float arrowHeight = 8 * displayMetrics.Density;
                float arrowWidth = 5 * displayMetrics.Density;

                // Each arrow figure is added only on the side the arrow sits on. SetPadding takes
                // left, top, right, bottom, so for PositionBelow the top padding is 10 + 12 = 22
                // px at density 2.
                int arrowWidthStart = (position == ToolTip.PositionBelow) ? (int)arrowWidth : 0;
                int arrowWidthEnd = (position == ToolTip.PositionAbove) ? (int)arrowWidth : 0;
                int arrowHeightTop = (position == ToolTip.PositionRightTo) ? (int)arrowHeight : 0;
                int arrowHeightBottom = (position == ToolTip.PositionLeftTo) ? (int)arrowHeight : 0;

                int paddingH = (int)(12 * displayMetrics.Density);
                int paddingV = (int)(6 * displayMetrics.Density);

                // Assumes the tooltip sits in a RelativeLayout; other layout params make
                // layoutParams null and the next line throws.
                var layoutParams = textView.LayoutParameters as RelativeLayout.LayoutParams;
                layoutParams.Width = (int)newWidth;
                textView.LayoutParameters = layoutParams;

                textView.SetIncludeFontPadding(false);

                textView.SetPadding(
                    arrowHeightTop + paddingH,
                    arrowWidthStart + paddingV,
                    arrowHeightBottom + paddingH,
                    arrowWidthEnd + paddingV
                );

                // Align the inner text to center
                textView.Gravity = GravityFlags.Center;

                // If we align the tooltip on the end / start side, we need to move it
                // so the arrow properly aligns with the icon.
                if (alignment == ToolTip.AlignRight)
                {
                    // Narrowing keeps the left edge and pulls the right edge in. Shifting right by
                    // the shrink, 40 px in the example above, puts the right edge back where it
                    // lined up with the anchor.
                    switch (position)
                    {
                        case ToolTip.PositionBelow:
                            tooltipView.TranslationX += translation;
                            break;
                        case ToolTip.PositionLeftTo:
                            tooltipView.TranslationX += translation;
                            break;
                    }
                }
            }
        }
    }
}
