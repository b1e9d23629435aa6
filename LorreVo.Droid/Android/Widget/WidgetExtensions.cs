/*
 * View helpers. One switches an EditText between text gravity and hint gravity depending on focus.
 * The others tint or hide one compound drawable of a TextView or Button. Those helpers pick the
 * drawable by indexing the array returned by GetCompoundDrawables, so the enum values are array
 * positions.
 */
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using AndroidX.Core.Content;

namespace Android.Widget
{
    public static class WidgetExtensions
    {
        /// <summary>
        /// Values index the compound-drawable array, which is ordered left, top, right, bottom, so
        /// 0 and 2 select the left and right icons.
        /// </summary>
        public enum DrawablePosition
        {
            Left = 0,
            Right = 2
        }

        /// <summary>
        /// Focus clears the hint and applies text gravity. On losing focus the hint and its gravity
        /// return only if the field is empty; otherwise the text gravity stays.
        /// </summary>
        public static void UpdateGravityWithHint(this EditText editText, bool hasFocus, GravityFlags textGravity, GravityFlags hintGravity, string hint)
        {
            if (hasFocus)
            {
                editText.Gravity = textGravity;
                editText.Hint = null;
            }
            else
            {
                if (string.IsNullOrEmpty(editText.Text))
                {
                    editText.Gravity = hintGravity;
                    editText.Hint = hint;
                }
            }
        }

        public static void SetIconColor(this TextView view, DrawablePosition position, int colorId)
        {
            var drawables = view.GetCompoundDrawables();
            SetDrawableColor(position, colorId, drawables);
        }

        public static void SetIconColor(this Button view, DrawablePosition position, int colorId)
        {
            var drawables = view.GetCompoundDrawables();
            SetDrawableColor(position, colorId, drawables);
        }

        private static void SetDrawableColor(DrawablePosition position, int colorId, Drawable[] drawables)
        {
            var drawable = drawables[(int)position];
            // colorId is a color resource id resolved through the application context. SrcIn
            // paints the icon in that color and keeps its alpha. A missing drawable at that
            // position is skipped.
            drawable?.SetColorFilter(new Color(ContextCompat.GetColor(Application.Context, colorId)),
                PorterDuff.Mode.SrcIn);
        }

        public static void SetIconVisible(this TextView view, DrawablePosition position, bool isVisible)
        {
            var drawables = view.GetCompoundDrawables();
            SetDrawableAlpha(position, isVisible, drawables);
        }

        private static void SetDrawableAlpha(DrawablePosition position, bool isVisible, Drawable[] drawables)
        {
            var drawable = drawables[(int)position];
            if (drawable != null)
            {
                // Alpha 0 hides the icon but keeps its bounds, so the text does not shift when it
                // is hidden or shown again.
                drawable.Alpha = isVisible ? 255 : 0;
            }
        }
    }
}
