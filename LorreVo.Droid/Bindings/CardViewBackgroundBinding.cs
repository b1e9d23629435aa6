/*
 * Target binding that pushes a bound Android color onto a CardView by setting its background
 * color; nothing here reports changes back from the view.
 */
using AndroidX.CardView.Widget;
using MvvmCross.Platforms.Android.Binding.Target;

namespace LorreVo.Droid.Bindings
{
    /// <summary>
    /// Sets CardView's background color.
    /// </summary>
    public class CardViewBackgroundBinding : MvxAndroidTargetBinding<CardView, Android.Graphics.Color>
    {
        public static readonly string PropertyName = "BackgroundColor";

        public CardViewBackgroundBinding(CardView target)
            : base(target)
        {
        }

        protected override void SetValueImpl(CardView target, Android.Graphics.Color value)
        {
            // A null target drops the value without writing anything.
            if (target == null)
            {
                return;
            }

            target.SetBackgroundColor(value);
        }
    }
}
