/*
 * Two-way binding for a custom SearchBar's Query. Bound values are written into the Query
 * property, and each TextChanged event from the bar sends the new text back through
 * FireValueChanged. The event is hooked in SubscribeToEvents and unhooked on dispose.
 */
using MvvmCross.Binding;
using MvvmCross.Platforms.Android.Binding.Target;
using LorreVo.Droid.Controls;

namespace LorreVo.Droid.Bindings
{
    /// <summary>
    /// SearchBarQuery binding.
    /// </summary>
    public class SearchBarQueryBinding : MvxAndroidTargetBinding<SearchBar, string>
    {
        public static readonly string PropertyName = nameof(SearchBar.Query);

        public override MvxBindingMode DefaultMode => MvxBindingMode.TwoWay;

        public SearchBarQueryBinding(SearchBar target)
            : base(target)
        {
        }

        public override void SubscribeToEvents()
        {
            base.SubscribeToEvents();

            Target.TextChanged += TextChangedHandler;
        }

        protected override void SetValueImpl(SearchBar target, string value)
        {
            if (target == null)
            {
                return;
            }

            target.Query = value;
        }

        protected override void Dispose(bool isDisposing)
        {
            base.Dispose(isDisposing);
            
            if (isDisposing && Target != null)
            {
                // Unhooked after base disposal, when the target is still there, as in
                // ButtonClickBinding.
                Target.TextChanged -= TextChangedHandler;
            }
        }

        private void TextChangedHandler(object sender, Android.Text.TextChangedEventArgs e)
        {
            // Text can be null; the null-conditional then sends null to the view model instead of
            // throwing.
            FireValueChanged(e.Text?.ToString());
        }
    }
}
