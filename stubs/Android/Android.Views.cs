// Stand-in for Android.Views of Mono.Android: views that keep their state and draw nothing, view groups, the layout inflater.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
	public interface IViewParent { }
	public class ContextThemeWrapper : ContextWrapper { }
	public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
	[Flags] public enum GravityFlags { Center = 17, Right = 5 }
	public enum TextAlignment { Center = 4 }
	public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3 }
	public enum MeasureSpecMode { Unspecified = 0, Exactly = 1 << 30, AtMost = 2 << 30 }
	[Flags] public enum WindowManagerFlags { Secure = 0x2000 }
	public class InflateException : Exception { public InflateException(string message, Exception inner) : base(message, inner) { } }

	public class Window : Java.Lang.Object
	{
		public WindowManagerFlags Flags { get; private set; }
		public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) => Flags = (Flags & ~mask) | (flags & mask);
	}

	public class MotionEvent : Java.Lang.Object
	{
		readonly float _x;
		public MotionEvent(MotionEventActions action, float x, float rawY) => (Action, _x, RawY) = (action, x, rawY);
		public MotionEventActions Action { get; }
		public float RawY { get; }
		public float GetX() => _x;
	}

	public class ViewTreeObserver : Java.Lang.Object
	{
		public event EventHandler GlobalLayout;
		internal void DispatchOnGlobalLayout(View view) => GlobalLayout?.Invoke(view, EventArgs.Empty);
	}

	public class ViewPropertyAnimator : Java.Lang.Object
	{
		readonly View _view;
		internal ViewPropertyAnimator(View view) => _view = view;
		/// <summary>
		/// Sets the alpha at once, unlike Android, which animates it over the animator's duration
		/// once the animation runs.
		/// </summary>
		public ViewPropertyAnimator Alpha(float value) { _view.Alpha = value; return this; }
	}

	public class View : Java.Lang.Object
	{
		sealed class Token : Java.Lang.Object, IBinder { }
		static readonly Token WindowBinder = new Token();
		bool _applied;

		public View(Context context) => Context = context;
		public View(Context context, IAttributeSet attrs) : this(context) => Apply(attrs as AttributeSet);
		public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs) { }
		public View(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context, attrs) { }
		protected View(IntPtr javaReference, JniHandleOwnership transfer) => Context = Application.Context;

		public Context Context { get; }
		public Resources Resources => Context?.Resources ?? Resources.Instance;
		public int Id { get; set; } = -1;
		public object Tag { get; set; }
		public ViewStates Visibility { get; set; }
		public bool Enabled { get; set; } = true;
		public float Alpha { get; set; } = 1;
		public float TranslationX { get; set; }
		public Color BackgroundColor { get; private set; }
		public int Left { get; private set; }
		public int Top { get; private set; }
		public int Right { get; private set; }
		public int Bottom { get; private set; }
		public int Width => Right - Left;
		public int Height => Bottom - Top;
		public int MeasuredWidth { get; private set; }
		public int MeasuredHeight { get; private set; }
		public int PaddingLeft { get; private set; }
		public int PaddingTop { get; private set; }
		public int PaddingRight { get; private set; }
		public int PaddingBottom { get; private set; }
		public int PaddingEnd => PaddingRight;
		public ViewGroup.LayoutParams LayoutParameters { get; set; }
		public IViewParent Parent { get; internal set; }
		public ViewTreeObserver ViewTreeObserver { get; } = new ViewTreeObserver();
		public bool IsAttachedToWindow { get; private set; }
		public IBinder WindowToken => IsAttachedToWindow ? WindowBinder : null;
		public bool NestedScrollingEnabled { get; set; } = true;
		public TextAlignment TextAlignment { get; set; }
		public bool IsFocused => (Context as Activity)?.CurrentFocus == this;

		public event EventHandler Click;
		public event EventHandler<TouchEventArgs> Touch;
		public event EventHandler FocusChange, ViewAttachedToWindow, ViewDetachedFromWindow, LayoutChange;
		public event EventHandler CapturedPointer, ContextClick, ContextMenuCreated, Drag, GenericMotion, Hover, KeyPress, LongClick, ScrollChange, SystemUiVisibilityChange, UnhandledKeyEvent;

		public static View Inflate(Context context, int resource, ViewGroup root) => LayoutInflater.From(context).Inflate(resource, root);

		public T FindViewById<T>(int id) where T : View => (T)FindView(id);
		internal virtual View FindView(int id) => id != -1 && Id == id ? this : null;

		internal virtual void Apply(AttributeSet attrs)
		{
			if (attrs == null || _applied) return;
			_applied = true;
			var id = attrs.Android("id");
			// Ids under @android: are skipped and the view keeps -1, unlike Android, which gives
			// it the framework's id. Other ids are looked up by the name after the slash, so
			// @+id/title uses title.
			if (id != null && id.Contains("id/") && !id.StartsWith("@android:")) Id = AppResources.Id("Id", id.Substring(id.IndexOf('/') + 1));
			Visibility = attrs.Android("visibility") switch { "invisible" => ViewStates.Invisible, "gone" => ViewStates.Gone, _ => Visibility };
			Enabled = attrs.Android("enabled") != "false" && Enabled;
			if (attrs.Android("alpha") is string alpha) Alpha = float.Parse(alpha, System.Globalization.CultureInfo.InvariantCulture);
			if (attrs.Android("tag") is string tag) Tag = AppResources.Resolve(tag);
			if (AppResources.Color(attrs.Android("background")) is int color) BackgroundColor = new Color(color);
		}

		public void SetBackgroundColor(Color color) => BackgroundColor = color;
		public ViewPropertyAnimator Animate() => new ViewPropertyAnimator(this);
		/// <summary>
		/// Does nothing here, unlike Android, which schedules a new measure and layout pass. This
		/// stub lays out views only through DispatchLayout.
		/// </summary>
		public void RequestLayout() { }
		/// <summary>
		/// Draws nothing onto the canvas, unlike Android.
		/// </summary>
		public void Draw(Canvas canvas) { }
		public void SetPadding(int left, int top, int right, int bottom) => (PaddingLeft, PaddingTop, PaddingRight, PaddingBottom) = (left, top, right, bottom);

		public void Measure(int widthMeasureSpec, int heightMeasureSpec)
		{
			var metrics = Resources.DisplayMetrics;
			MeasuredWidth = MeasureSize(widthMeasureSpec, LayoutParameters?.Width ?? -1, metrics.WidthPixels);
			MeasuredHeight = MeasureSize(heightMeasureSpec, LayoutParameters?.Height ?? -1, metrics.HeightPixels);
		}

		/// <summary>
		/// Unlike Android, no OnMeasure is called. An exact spec gives its size and an at-most spec
		/// gives the smaller of its size and the natural size. An unspecified spec gives the
		/// natural size: the layout width or height, the screen size for match_parent or for no
		/// layout parameters, and 0 for wrap_content. AtMost 300 with match_parent on a 1080 screen
		/// gives 300.
		/// </summary>
		static int MeasureSize(int spec, int wanted, int screen)
		{
			var size = spec & 0x3FFFFFFF;
			var natural = wanted >= 0 ? wanted : wanted == ViewGroup.LayoutParams.MatchParent ? screen : 0;
			return ((uint)spec >> 30) switch { 1 => size, 2 => System.Math.Min(size, natural), _ => natural };
		}

		public void Layout(int l, int t, int r, int b)
		{
			(Left, Top, Right, Bottom) = (l, t, r, b);
			LayoutChange?.Invoke(this, EventArgs.Empty);
		}

		internal virtual void DispatchLayout()
		{
			if (Visibility == ViewStates.Gone) return;
			// Each view is measured with unspecified specs and laid out at 0,0 on its own.
			// Children therefore get no offset from their parent, unlike Android's layout pass.
			Measure(0, 0);
			Layout(0, 0, MeasuredWidth, MeasuredHeight);
			ViewTreeObserver.DispatchOnGlobalLayout(this);
		}

		internal virtual void DispatchAttached()
		{
			if (IsAttachedToWindow) return;
			IsAttachedToWindow = true;
			OnAttachedToWindow();
			ViewAttachedToWindow?.Invoke(this, EventArgs.Empty);
		}

		internal virtual void DispatchDetached()
		{
			if (!IsAttachedToWindow) return;
			IsAttachedToWindow = false;
			OnDetachedFromWindow();
			ViewDetachedFromWindow?.Invoke(this, EventArgs.Empty);
		}

		protected virtual void OnAttachedToWindow() { }
		protected virtual void OnDetachedFromWindow() { }

		public bool RequestFocus()
		{
			// Any visible view in an activity can take focus here, whereas Android also requires
			// the view to be focusable.
			if (Visibility != ViewStates.Visible || !(Context is Activity activity)) return false;
			var old = activity.CurrentFocus;
			activity.CurrentFocus = this;
			if (old != this) { old?.FocusChange?.Invoke(old, EventArgs.Empty); FocusChange?.Invoke(this, EventArgs.Empty); }
			return true;
		}

		public void ClearFocus()
		{
			if (!IsFocused) return;
			((Activity)Context).CurrentFocus = null;
			FocusChange?.Invoke(this, EventArgs.Empty);
		}

		public bool CallOnClick()
		{
			if (Click == null) return false;
			Click(this, EventArgs.Empty);
			return true;
		}

		public bool PerformClick() => CallOnClick();

		public virtual bool OnTouchEvent(MotionEvent e)
		{
			if (Click == null) return false;
			if (Enabled && e.Action == MotionEventActions.Up) PerformClick();
			return true;
		}

		public bool DispatchTouchEvent(MotionEvent e)
		{
			if (Touch != null && Enabled)
			{
				var args = new TouchEventArgs(true, e);
				Touch(this, args);
				if (args.Handled) return true;
			}
			return OnTouchEvent(e);
		}

		public void Tap(float x = 0)
		{
			DispatchTouchEvent(new MotionEvent(MotionEventActions.Down, x, 0));
			DispatchTouchEvent(new MotionEvent(MotionEventActions.Up, x, 0));
		}

		public static class MeasureSpec
		{
			public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & 0x3FFFFFFF) | (int)mode;
		}

		public class TouchEventArgs : EventArgs
		{
			public TouchEventArgs(bool handled, MotionEvent e) => (Handled, Event) = (handled, e);
			public bool Handled { get; set; }
			public MotionEvent Event { get; }
		}
	}

	public class ViewGroup : View, IViewParent
	{
		readonly List<View> _children = new List<View>();

		public ViewGroup(Context context) : base(context) { }
		public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }
		public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs) { }
		protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public event EventHandler ChildViewAdded, ChildViewRemoved, AnimationStart, AnimationEnd, AnimationRepeat;
		public int ChildCount => _children.Count;
		public View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;
		public int IndexOfChild(View child) => _children.IndexOf(child);

		public void AddView(View child) => AddView(child, -1);
		public void AddView(View child, LayoutParams layoutParams) { child.LayoutParameters = layoutParams; AddView(child, -1); }
		public void AddView(View child, int index)
		{
			if (child.Parent != null) throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
			child.LayoutParameters ??= GenerateLayoutParams(null);
			_children.Insert(index < 0 ? _children.Count : index, child);
			child.Parent = this;
			ChildViewAdded?.Invoke(this, EventArgs.Empty);
			if (IsAttachedToWindow) child.DispatchAttached();
		}

		public void RemoveView(View child)
		{
			if (!_children.Remove(child)) return;
			child.Parent = null;
			if (IsAttachedToWindow) child.DispatchDetached();
			ChildViewRemoved?.Invoke(this, EventArgs.Empty);
		}

		public void RemoveAllViews() { foreach (var child in _children.ToList()) RemoveView(child); }

		internal virtual LayoutParams GenerateLayoutParams(AttributeSet attrs) => new MarginLayoutParams(attrs);

		internal override View FindView(int id) => base.FindView(id) ?? _children.Select(c => c.FindView(id)).FirstOrDefault(v => v != null);
		internal override void DispatchLayout() { base.DispatchLayout(); if (Visibility != ViewStates.Gone) foreach (var child in _children.ToList()) child.DispatchLayout(); }
		internal override void DispatchAttached() { base.DispatchAttached(); foreach (var child in _children.ToList()) child.DispatchAttached(); }
		internal override void DispatchDetached() { foreach (var child in _children.ToList()) child.DispatchDetached(); base.DispatchDetached(); }

		public class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1, WrapContent = -2;
			public LayoutParams(int width, int height) => (Width, Height) = (width, height);
			internal LayoutParams(AttributeSet attrs) : this(Size(attrs?.Android("layout_width")), Size(attrs?.Android("layout_height"))) { }
			/// <summary>
			/// A missing layout_width or layout_height gives wrap_content here, where Android's
			/// inflater throws.
			/// </summary>
			static int Size(string text) => text switch { null or "wrap_content" => WrapContent, "match_parent" or "fill_parent" => MatchParent, _ => (int)AppResources.Dimension(text) };
			public int Width { get; set; }
			public int Height { get; set; }
		}

		public class MarginLayoutParams : LayoutParams
		{
			public MarginLayoutParams(int width, int height) : base(width, height) { }
			internal MarginLayoutParams(AttributeSet attrs) : base(attrs)
			{
				// Each side takes its own margin first, then the start or end one, and
				// layout_margin only when neither is set. On Android, a given layout_margin
				// overrides all four sides.
				int M(string name, string relative = null) => (int)AppResources.Dimension(attrs?.Android(name) ?? (relative == null ? null : attrs?.Android(relative)) ?? attrs?.Android("layout_margin") ?? "0");
				SetMargins(M("layout_marginLeft", "layout_marginStart"), M("layout_marginTop"), M("layout_marginRight", "layout_marginEnd"), M("layout_marginBottom"));
			}
			public int LeftMargin { get; set; }
			public int TopMargin { get; set; }
			public int RightMargin { get; set; }
			public int BottomMargin { get; set; }
			public void SetMargins(int left, int top, int right, int bottom) => (LeftMargin, TopMargin, RightMargin, BottomMargin) = (left, top, right, bottom);
		}
	}

	public class LayoutInflater : Java.Lang.Object
	{
		public static Action<View, IAttributeSet> ViewCreated { get; set; }
		static readonly Dictionary<string, XDocument> _layouts = new Dictionary<string, XDocument>();
		static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();

		LayoutInflater(Context context) => Context = context;
		public Context Context { get; }
		public static LayoutInflater From(Context context) => new LayoutInflater(context);

		public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

		public View Inflate(int resource, ViewGroup root, bool attachToRoot)
		{
			var element = Layout(AppResources.Name("Layout", resource)).Root;
			if (element.Name.LocalName == "merge")
			{
				if (root == null || !attachToRoot) throw new InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true", null);
				InflateChildren(element, root);
				return root;
			}
			var view = CreateTree(element, root);
			if (root != null && attachToRoot) { root.AddView(view); return root; }
			return view;
		}

		static XDocument Layout(string name)
		{
			lock (_layouts)
				if (!_layouts.TryGetValue(name, out var doc))
					_layouts[name] = doc = XDocument.Load(Path.Combine(Stubs.Phone.AppDir, "Resources", "layout", name + ".xml"), LoadOptions.SetLineInfo);
			lock (_layouts) return _layouts[name];
		}

		View CreateTree(XElement element, ViewGroup parent)
		{
			var name = element.Name.LocalName == "view" ? (string)element.Attribute("class") : element.Name.LocalName;
			var attrs = new AttributeSet(element);
			View view;
			try
			{
				var type = FindType(name) ?? throw new InvalidOperationException("Class not found: " + name);
				view = (View)(type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) }) is ConstructorInfo ctor
					? ctor.Invoke(new object[] { Context, attrs })
					: Activator.CreateInstance(type, Context));
			}
			catch (Exception e)
			{
				throw new InflateException($"Binary XML file line #{((IXmlLineInfo)element).LineNumber}: Error inflating class {name}", e is TargetInvocationException ? e.InnerException : e);
			}
			view.Apply(attrs);
			if (parent != null) view.LayoutParameters = parent.GenerateLayoutParams(attrs);
			if (element.HasElements)
				InflateChildren(element, view as ViewGroup ?? throw new InflateException($"Binary XML file line #{((IXmlLineInfo)element).LineNumber}: {name} is not a ViewGroup", null));
			ViewCreated?.Invoke(view, attrs);
			return view;
		}

		void InflateChildren(XElement element, ViewGroup parent)
		{
			foreach (var child in element.Elements())
			{
				switch (child.Name.LocalName)
				{
					// A requestFocus tag is skipped here, where Android gives focus to its parent
					// view.
					case "requestFocus": break;
					case "include":
						var attrs = new AttributeSet(child);
						var layout = (string)child.Attribute("layout");
						var root = Layout(layout.Substring(layout.IndexOf('/') + 1)).Root;
						if (root.Name.LocalName == "merge") { InflateChildren(root, parent); break; }
						var included = CreateTree(root, parent);
						if (attrs.Android("id") is string id) included.Id = AppResources.Id("Id", id.Substring(id.IndexOf('/') + 1));
						if (attrs.Android("visibility") != null) included.Visibility = attrs.Android("visibility") == "gone" ? ViewStates.Gone : attrs.Android("visibility") == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
						if (attrs.Android("layout_width") != null && attrs.Android("layout_height") != null) included.LayoutParameters = parent.GenerateLayoutParams(attrs);
						parent.AddView(included);
						break;
					default:
						parent.AddView(CreateTree(child, parent));
						break;
				}
			}
		}

		static Type FindType(string name)
		{
			lock (_types)
			{
				if (_types.TryGetValue(name, out var found)) return found;
				var own = typeof(View).Assembly;
				if (!name.Contains('.'))
					found = new[] { "Android.Widget.", "Android.Views.", "Android.Webkit." }.Select(ns => own.GetType(ns + name)).FirstOrDefault(t => t != null);
				for (var pass = 0; found == null && pass < 2; pass++)
				{
					var assemblies = AppDomain.CurrentDomain.GetAssemblies();
					found = assemblies.Select(a => a.GetType(name)).FirstOrDefault(t => t != null)
						?? assemblies.SelectMany(Types).FirstOrDefault(t => string.Equals(t.FullName, name, StringComparison.OrdinalIgnoreCase) && typeof(View).IsAssignableFrom(t));
					if (found == null && pass == 0)
						foreach (var reference in assemblies.SelectMany(a => a.GetReferencedAssemblies()).ToList())
							try { Assembly.Load(reference); } catch (Exception) { }
				}
				return _types[name] = found;
			}
		}

		static IEnumerable<Type> Types(Assembly assembly)
		{
			try { return assembly.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
		}
	}
}

namespace Android.Views.InputMethods
{
	public enum ShowFlags { Implicit = 1 }
	public enum HideSoftInputFlags { None = 0 }
	[Flags] public enum ImeAction { Done = 6 }

	public class InputMethodManager : Java.Lang.Object
	{
		public static bool KeyboardShown { get; private set; }
		public bool ShowSoftInput(View view, ShowFlags flags) => KeyboardShown = view.IsFocused;
		public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) { var shown = KeyboardShown && windowToken != null; if (shown) KeyboardShown = false; return shown; }
	}
}

namespace Android.Views.Animations
{
	public class DecelerateInterpolator : Java.Lang.Object, Android.Animation.ITimeInterpolator { }
}
