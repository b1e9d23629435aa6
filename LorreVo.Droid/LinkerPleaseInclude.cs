/*
 * Gives the Xamarin.Android linker direct references to view members that MvvmCross bindings reach
 * only through reflection, so linking keeps them in the app. Each Include method touches the
 * properties and events of one control type. What those assignments and handlers would do at run
 * time does not matter; only the references count. Preserve with AllMembers keeps this class and
 * its methods from being stripped in turn.
 */
using Android.Runtime;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using LorreVo.Droid.Controls;


namespace LorreVo.Droid
{
    [Preserve(AllMembers =true)]
    public class LinkerPleaseInclude
    {
        public void Include(TextView textView)
        {
            // Reading and writing Text keeps both the getter and the setter of the property.
            textView.Text = textView.Text + "";
            // Subscribing to each text event keeps its add accessor, which bindings to text
            // changes need.
            textView.AfterTextChanged += (sender, args) => textView.Text = "";
            textView.BeforeTextChanged += (sender, args) => textView.Text = "";
            textView.TextChanged += (sender, args) => textView.Text = "";
        }


        public void Include(Button button)
        {
            // Keeps the Click event that command bindings attach to.
            button.Click += (sender, e) => button.Text = "";
        }

        public void Include(Switch switchControl)
        {
            // Keeps CheckedChange together with both accessors of Checked.
            switchControl.CheckedChange += (sender, e) => switchControl.Checked = !switchControl.Checked;
        }

        public void Include(DraggableButton draggableButton)
        {
            // Setting Alpha on the app's own draggable control keeps the type and that setter.
            draggableButton.Alpha = 0.5f;
        }


        /// <summary>
        /// Every event RecyclerView exposes is listed, so any of them can be bound; TextAlignment
        /// serves only as a simple target for each handler body.
        /// </summary>
        public void Include(RecyclerView recyclerView)
        {
            recyclerView.ChildViewAdded += (sender, e) => recyclerView.TextAlignment = Android.Views.TextAlignment.Center;
            recyclerView.AnimationEnd += (sender, e) => recyclerView.TextAlignment = Android.Views.TextAlignment.Center;
            recyclerView.AnimationStart += (sender, e) => recyclerView.TextAlignment = Android.Views.TextAlignment.Center;
            recyclerView.AnimationRepeat += (sender, e) => recyclerView.TextAlignment = Android.Views.TextAlignment.Center;
            recyclerView.CapturedPointer += (sender, e) => recyclerView.TextAlignment = Android.Views.TextAlignment.Center;
            recyclerView.ChildViewAttachedToWindow += (sender, e) => recyclerView.TextAlignment = Android.Views.TextAlignment.Center;
            recyclerView.ChildViewDetachedFromWindow += (sender, e) => recyclerView.TextAlignment = Android.Views.TextAlignment.Center;
            recyclerView.ChildViewRemoved += (sender, e) => recyclerView.TextAlignment = Android.Views.TextAlignment.Center;
            recyclerView.Click += (sender, e) => recyclerView.TextAlignment = Android.Views.TextAlignment.Center;
            recyclerView.ContextClick += (sender, e) => recyclerView.TextAlignment = Android.Views.TextAlignment.Center;
            recyclerView.ContextMenuCreated += (sender, e) => recyclerView.TextAlignment = Android.Views.TextAlignment.Center;
            recyclerView.Drag += (sender, e) => recyclerView.TextAlignment = Android.Views.TextAlignment.Center;
            recyclerView.FocusChange += (sender, e) => recyclerView.TextAlignment = Android.Views.TextAlignment.Center;
            recyclerView.GenericMotion += (sender, e) => recyclerView.TextAlignment = Android.Views.TextAlignment.Center;
            recyclerView.Hover += (sender, e) => recyclerView.TextAlignment = Android.Views.TextAlignment.Center;
            recyclerView.InterceptTouchEvent += (sender, e) => recyclerView.TextAlignment = Android.Views.TextAlignment.Center;
            recyclerView.KeyPress += (sender, e) => recyclerView.TextAlignment = Android.Views.TextAlignment.Center;
            recyclerView.LayoutChange += (sender, e) => recyclerView.TextAlignment = Android.Views.TextAlignment.Center;
            recyclerView.LongClick += (sender, e) => recyclerView.TextAlignment = Android.Views.TextAlignment.Center;
            recyclerView.RecyclerEvent += (sender, e) => recyclerView.TextAlignment = Android.Views.TextAlignment.Center;
            recyclerView.RequestDisallowInterceptTouchEvent += (sender, e) => recyclerView.TextAlignment = Android.Views.TextAlignment.Center;
            recyclerView.ScrollChange += (sender, e) => recyclerView.TextAlignment = Android.Views.TextAlignment.Center;
            recyclerView.SystemUiVisibilityChange += (sender, e) => recyclerView.TextAlignment = Android.Views.TextAlignment.Center;
            recyclerView.Touch += (sender, e) => recyclerView.TextAlignment = Android.Views.TextAlignment.Center;
            recyclerView.TouchEvent += (sender, e) => recyclerView.TextAlignment = Android.Views.TextAlignment.Center;
            recyclerView.UnhandledKeyEvent += (sender, e) => recyclerView.TextAlignment = Android.Views.TextAlignment.Center;
            recyclerView.ViewAttachedToWindow += (sender, e) => recyclerView.TextAlignment = Android.Views.TextAlignment.Center;
            recyclerView.ViewDetachedFromWindow += (sender, e) => recyclerView.TextAlignment = Android.Views.TextAlignment.Center;
        }
    }
}
