// Stand-in for Android.Widget of Mono.Android: text, buttons, images and layouts holding their state, toasts.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
	/// <summary>
	/// Widgets here keep the state set on them or read from layout attributes, and their setters
	/// raise events synchronously; a toast only passes its text to Stubs.Phone.
	/// </summary>
	public enum Orientation { Horizontal = 0, Vertical = 1 }
	public enum ToastLength { Short = 0, Long = 1 }
	public class PopupMenu : Java.Lang.Object { }

	public class TextView : View
	{
		string _text = "";
		readonly Drawable[] _drawables = new Drawable[4];
		public TextView(Context context) : base(context) { }
		public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		/// <summary>
		/// This stub ignores defStyleAttr and defStyleRes, unlike Android, which applies that
		/// default style to the view.
		/// </summary>
		public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }
		public TextView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs) { }
		protected TextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public string Text
		{
			get => _text;
			set
			{
				BeforeTextChanged?.Invoke(this, EventArgs.Empty);
				_text = value ?? "";
				TextChanged?.Invoke(this, new TextChangedEventArgs(_text));
				AfterTextChanged?.Invoke(this, EventArgs.Empty);
			}
		}
		public string Hint { get; set; }
		public GravityFlags Gravity { get; set; }
		public ITransformationMethod TransformationMethod { get; set; }
		public Color TextColor { get; private set; } = Color.Black;
		public Color HintTextColor { get; private set; }
		public bool IncludeFontPadding { get; private set; } = true;
		public event EventHandler<EditorActionEventArgs> EditorAction;
		public event EventHandler<TextChangedEventArgs> TextChanged;
		public event EventHandler BeforeTextChanged, AfterTextChanged;

		internal override void Apply(AttributeSet attrs)
		{
			base.Apply(attrs);
			if (attrs == null) return;
			if (attrs.Android("text") is string text) _text = AppResources.Resolve(text);
			if (attrs.Android("hint") is string hint) Hint = AppResources.Resolve(hint);
			if (AppResources.Color(attrs.Android("textColor")) is int color) TextColor = new Color(color);
			if (attrs.Android("inputType")?.Contains("Password") == true) TransformationMethod = PasswordTransformationMethod.Instance;
			string[][] names = { new[] { "drawableLeft", "drawableStart" }, new[] { "drawableTop" }, new[] { "drawableRight", "drawableEnd" }, new[] { "drawableBottom" } };
			for (var i = 0; i < 4; i++)
				foreach (var name in names[i])
					if (attrs.Android(name) is string drawable) _drawables[i] = new Drawable(drawable.Substring(drawable.IndexOf('/') + 1));
		}

		public void SetTextColor(Color color) => TextColor = color;
		public void SetHintTextColor(Color color) => HintTextColor = color;
		public Drawable[] GetCompoundDrawables() => (Drawable[])_drawables.Clone();
		public void SetIncludeFontPadding(bool includePad) => IncludeFontPadding = includePad;
		public void OnEditorAction(ImeAction actionCode) => EditorAction?.Invoke(this, new EditorActionEventArgs(actionCode));

		public class EditorActionEventArgs : EventArgs
		{
			public EditorActionEventArgs(ImeAction actionId) => ActionId = actionId;
			public ImeAction ActionId { get; }
			public bool Handled { get; set; } = true;
		}
	}

	public class EditText : TextView
	{
		public EditText(Context context) : base(context) { }
		public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public EditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }
		public EditText(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs) { }
		protected EditText(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
		public int SelectionStart { get; private set; }
		/// <summary>
		/// An out-of-range index throws .NET IndexOutOfRangeException here, whereas Android raises
		/// IndexOutOfBoundsException.
		/// </summary>
		public void SetSelection(int index) => SelectionStart = index >= 0 && index <= Text.Length ? index : throw new IndexOutOfRangeException($"setSpan ({index} ... {index}) ends beyond length {Text.Length}");
	}

	public class Button : TextView
	{
		public Button(Context context) : base(context) { }
		public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class CompoundButton : Button
	{
		bool _checked;
		public CompoundButton(Context context) : base(context) { }
		public CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { _checked = (attrs as AttributeSet)?.Android("checked") == "true"; }
		public event EventHandler CheckedChange;
		public bool Checked { get => _checked; set { if (_checked == value) return; _checked = value; CheckedChange?.Invoke(this, EventArgs.Empty); } }
		public override bool OnTouchEvent(MotionEvent e)
		{
			if (Enabled && e.Action == MotionEventActions.Up) Checked = !Checked;
			return base.OnTouchEvent(e) || Enabled;
		}
	}

	public class Switch : CompoundButton
	{
		public Switch(Context context) : base(context) { }
		public Switch(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class ImageView : View
	{
		public ImageView(Context context) : base(context) { }
		public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public ImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }
		protected ImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
		public Drawable Drawable { get; private set; }
		public Color? ColorFilter { get; private set; }
		internal override void Apply(AttributeSet attrs)
		{
			base.Apply(attrs);
			if (attrs?.Android("src") is string src) Drawable = new Drawable(src.Substring(src.IndexOf('/') + 1));
		}
		public void SetColorFilter(Color color) => ColorFilter = color;
		/// <summary>
		/// The PorterDuff mode is ignored here and only the color is stored, unlike Android, which
		/// blends the color using that mode.
		/// </summary>
		public void SetColorFilter(Color color, PorterDuff.Mode mode) => ColorFilter = color;
		public void SetImageResource(int resId) => Drawable = Context.GetDrawable(resId);
		public void SetImageDrawable(Drawable drawable) => Drawable = drawable;
	}

	public class ImageButton : ImageView
	{
		public ImageButton(Context context) : base(context) { }
		public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class FrameLayout : ViewGroup
	{
		public FrameLayout(Context context) : base(context) { }
		public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }
		public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs) { }
		protected FrameLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
	}

	public class LinearLayout : ViewGroup
	{
		public LinearLayout(Context context) : base(context) { }
		public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
		internal override ViewGroup.LayoutParams GenerateLayoutParams(AttributeSet attrs) => new LayoutParams(attrs);
		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
			internal LayoutParams(AttributeSet attrs) : base(attrs) { }
		}
	}

	public class RelativeLayout : ViewGroup
	{
		public RelativeLayout(Context context) : base(context) { }
		public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
		internal override ViewGroup.LayoutParams GenerateLayoutParams(AttributeSet attrs) => new LayoutParams(attrs);
		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
			internal LayoutParams(AttributeSet attrs) : base(attrs) { }
		}
	}

	public class Toast : Java.Lang.Object
	{
		Toast(string text) => Text = text;
		public string Text { get; }
		/// <summary>
		/// This stub ignores the duration; Android uses it to decide how long the toast stays on
		/// screen.
		/// </summary>
		public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);
		public void Show() => Stubs.Phone.Show("toast: " + Text);
	}
}
