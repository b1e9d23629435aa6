/*
 * Bridges a Button's Click event to a bound ICommand: the constructor hooks the click,
 * SetValueImpl stores each new command, and each click runs whichever command is currently stored.
 */
using System;
using System.Windows.Input;
using Android.Widget;
using MvvmCross.Platforms.Android.Binding.Target;

namespace LorreVo.Droid.Bindings
{
    public class ButtonClickBinding : MvxAndroidTargetBinding<Button, ICommand>
    {
        public const string PropertyName = "ButtonClick";

        private ICommand _command;

        public ButtonClickBinding(Button target)
            : base(target)
        {
            target.Click += ClickHandler;
        }

        protected override void SetValueImpl(Button target, ICommand value)
        {
            _command = value;
        }

        protected override void Dispose(bool isDisposing)
        {
            base.Dispose(isDisposing);

            if (isDisposing && Target != null)
                Target.Click -= ClickHandler;
        }

        private void ClickHandler(object sender, EventArgs e)
        {
            // A null command, before any value arrives or after null is bound, makes clicks do
            // nothing; the command always receives a null parameter.
            if (_command != null)
                _command.Execute(null);
        }
    }
}
