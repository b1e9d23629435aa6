/*
 * One-way binding that applies each bound Android color as a TextView's text color, writing
 * through the Target property on every value change.
 */
using Android.Graphics;
using Android.Widget;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;

namespace LorreVo.Droid.Bindings
{
    /// <summary>
    /// MvxTextColorTargetBinding implementation.
    /// </summary>
    public class TextColorMvxTargetBinding : MvxTargetBinding<TextView, Color>
    {
        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        public TextColorMvxTargetBinding(TextView target)
            : base(target)
        {
        }

        protected override void SetValue(Color value)
        {
            Target.SetTextColor(value);
        }
    }
}
