/*
 * One-way binding that tints an ImageView with a bound color through a SrcIn color filter, so the
 * color replaces the image's colors wherever the image has pixels while its alpha is kept.
 */
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Widget;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;

namespace LorreVo.Droid.Bindings
{
    public class ImageViewTintBinding : MvxTargetBinding<ImageView, Color>
    {
        public const string PropertyName = "Tint";

        public ImageViewTintBinding(ImageView target)
            : base(target)
        {
        }

        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        protected override void SetValue(Color value)
        {
            Target.SetColorFilter(value, PorterDuff.Mode.SrcIn);
        }
    }
}
