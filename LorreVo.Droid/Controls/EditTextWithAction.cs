/*
 * EditText that runs a registered callback when a touch is released over its right compound
 * drawable or slightly to its left. AddActionOnRightDrawableTap stores a single action and
 * replaces any earlier one. OnTouchEvent consumes a release that hits the drawable; every other
 * event goes to the base.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using System;

namespace LorreVo.Droid.Controls
{
    public class EditTextWithAction : EditText
    {
        private Action<EditTextWithAction> _rightDrawableAction;

        public EditTextWithAction(Context context) : base(context)
        {
        }

        public EditTextWithAction(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public EditTextWithAction(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public EditTextWithAction(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

#pragma warning disable IDE0060 // Remove unused parameter
#pragma warning disable SA1138 // Constructor parameter lines should not end with a comment
        protected EditTextWithAction(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
#pragma warning restore SA1138 // Constructor parameter lines should not end with a comment
#pragma warning restore IDE0060 // Remove unused parameter
        {
        }

        public void AddActionOnRightDrawableTap(Action<EditTextWithAction> action)
        {
            _rightDrawableAction = action;
        }

        //
        // Summary:
        //     Implement this method to handle touch screen motion events.
        public override bool OnTouchEvent(MotionEvent e)
        {
            if (Enabled && _rightDrawableAction != null && e.Action == MotionEventActions.Up)
            {
                Drawable[] drawables = GetCompoundDrawables();
                // The compound drawables array is indexed by position; the right slot is empty
                // when no right drawable is set, and then no tap is recognised.
                Drawable clearIconDrawable = drawables[(int)WidgetExtensions.DrawablePosition.Right];

                if (clearIconDrawable != null)
                {
                    int touchX = (int)e.GetX();
                    // The drawable's left edge is measured from the view's own width: a 500 px
                    // view with 20 px end padding and a 48 px wide icon gives 432, and the 12 px
                    // tolerance accepts releases at x of 420 or more.
                    int leftEdgeOfRightDrawable = Right - Left - PaddingEnd - clearIconDrawable.Bounds.Right;
                    int hitTolerance = 12;

                    if (touchX >= leftEdgeOfRightDrawable - hitTolerance)
                    {
                        _rightDrawableAction(this);

                        // Returning true consumes the release, so the base EditText does not also
                        // handle it.
                        return true;
                    }
                }
            }

            return base.OnTouchEvent(e);
        }
    }
}
