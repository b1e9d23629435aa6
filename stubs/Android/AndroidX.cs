// Stand-in for the AndroidX libraries (AppCompat, Core, CardView, ConstraintLayout, DrawerLayout, RecyclerView, SwipeRefreshLayout, Transitions).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace AndroidX.AppCompat.App
{
	public class AppCompatActivity : Activity
	{
		public ActionBar SupportActionBar { get; private set; }
		public void SetSupportActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar) => SupportActionBar = toolbar == null ? null : new ActionBar();
	}

	public class ActionBar : Java.Lang.Object
	{
		public bool DisplayShowTitleEnabled { get; private set; } = true;
		public void SetDisplayShowTitleEnabled(bool showTitle) => DisplayShowTitleEnabled = showTitle;
	}

	public class AlertDialog : Dialog
	{
		string _title, _message, _positive, _negative;
		EventHandler<DialogClickEventArgs> _onPositive, _onNegative;

		public override void Show()
		{
			Stubs.Phone.ShowDialog(new Stubs.Phone.Dialog { Title = _title, Message = _message, Ok = _positive, Cancel = _negative })
				.ContinueWith(answer => Stubs.Phone.RunOnUi(() =>
				{
					if (answer.Result != null) _onPositive?.Invoke(this, new DialogClickEventArgs(-1));
					else _onNegative?.Invoke(this, new DialogClickEventArgs(-2));
				}));
		}

		public class Builder : Java.Lang.Object
		{
			readonly AlertDialog _dialog = new AlertDialog();
			public Builder(Context context) { }
			public Builder SetTitle(string title) { _dialog._title = title; return this; }
			public Builder SetMessage(string message) { _dialog._message = message; return this; }
			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { (_dialog._positive, _dialog._onPositive) = (text, handler); return this; }
			public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { (_dialog._negative, _dialog._onNegative) = (text, handler); return this; }
			/// <summary>
			/// Each call returns the same dialog instance here, unlike Android, where every Create
			/// builds a new dialog.
			/// </summary>
			public AlertDialog Create() => _dialog;
		}
	}
}

namespace AndroidX.AppCompat.Widget
{
	public class Toolbar : ViewGroup
	{
		public Toolbar(Context context) : base(context) { }
		public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class AppCompatImageView : ImageView
	{
		public AppCompatImageView(Context context) : base(context) { }
		public AppCompatImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public AppCompatImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }
	}
}

namespace AndroidX.Core.Content
{
	public static class ContextCompat
	{
		public static int GetColor(Context context, int id) => context.Resources.GetColor(id, null);
	}

	public class FileProvider : Java.Lang.Object
	{
		public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
		{
			// Only the cache and files directories are roots here, mapped to fixed path names;
			// Android takes the roots and their names from the provider's configured paths XML.
			foreach (var (name, root) in new[] { ("cache", context.CacheDir), ("files", context.FilesDir) })
				if (file.AbsolutePath.StartsWith(root.AbsolutePath + "/"))
					return Android.Net.Uri.Parse($"content://{authority}/{name}/{string.Join("/", file.AbsolutePath.Substring(root.AbsolutePath.Length + 1).Split('/').Select(Uri.EscapeDataString))}");
			throw new ArgumentException("Failed to find configured root that contains " + file.AbsolutePath);
		}
	}

}

namespace AndroidX.Core.App
{
	public static class ShareCompat
	{
		public class IntentBuilder : Java.Lang.Object
		{
			readonly Activity _activity;
			readonly Intent _intent = new Intent(Intent.ActionSend);
			string _title;
			IntentBuilder(Activity activity) => _activity = activity ?? throw new NullReferenceException("activity");
			public static IntentBuilder From(Activity activity) => new IntentBuilder(activity);
			public IntentBuilder SetType(string mimeType) { _intent.SetType(mimeType); return this; }
			public IntentBuilder SetChooserTitle(string title) { _title = title; return this; }
			public IntentBuilder SetText(string text) { _intent.PutExtra(Intent.ExtraText, text); return this; }
			public void StartChooser() => _activity.StartActivity(Intent.CreateChooser(_intent, _title));
		}
	}

	public static class NotificationCompat
	{
		public class Builder : Java.Lang.Object
		{
			readonly Notification _notification = new Notification();
			public Builder(Context context, string channelId) => _notification.ChannelId = channelId;
			public Builder SetSmallIcon(int icon) { _notification.SmallIcon = icon; return this; }
			public Builder SetContentTitle(string title) { _notification.Title = title; return this; }
			public Builder SetContentText(string text) { _notification.Text = text; return this; }
			public Builder SetAutoCancel(bool autoCancel) { _notification.AutoCancel = autoCancel; return this; }
			public Builder SetContentIntent(PendingIntent intent) { _notification.ContentIntent = intent; return this; }
			public Notification Build() => _notification;
		}
	}

	public class NotificationManagerCompat : Java.Lang.Object
	{
		public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat();
		public void Notify(int id, Notification notification) => new NotificationManager().Notify(id, notification);
	}
}

namespace AndroidX.CardView.Widget
{
	public class CardView : FrameLayout
	{
		public CardView(Context context) : base(context) { }
		public CardView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public CardView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }
		protected CardView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
		public ColorStateList CardBackgroundColor { get; private set; } = new ColorStateList(Color.White);
		internal override void Apply(AttributeSet attrs)
		{
			base.Apply(attrs);
			if (AppResources.Color(attrs?.App("cardBackgroundColor")) is int color) CardBackgroundColor = new ColorStateList(color);
		}
		public void SetCardBackgroundColor(int color) => CardBackgroundColor = new ColorStateList(color);
	}
}

namespace AndroidX.ConstraintLayout.Widget
{
	public class ConstraintLayout : ViewGroup
	{
		public ConstraintLayout(Context context) : base(context) { }
		public ConstraintLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
		internal override ViewGroup.LayoutParams GenerateLayoutParams(AttributeSet attrs) => new LayoutParams(attrs);
		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
			internal LayoutParams(AttributeSet attrs) : base(attrs) => VerticalBias = attrs?.App("layout_constraintVertical_bias") is string bias ? float.Parse(bias, System.Globalization.CultureInfo.InvariantCulture) : 0.5f;
			public float VerticalBias { get; set; } = 0.5f;
		}
	}

	public class ConstraintSet : Java.Lang.Object
	{
		public const int Top = 3, Bottom = 4;
		readonly Dictionary<int, float> _biases = new Dictionary<int, float>();
		readonly HashSet<(int, int, int, int)> _connections = new HashSet<(int, int, int, int)>();
		public void Clone(ConstraintLayout layout)
		{
			for (var i = 0; i < layout.ChildCount; i++)
				if (layout.GetChildAt(i).LayoutParameters is ConstraintLayout.LayoutParams p) _biases[layout.GetChildAt(i).Id] = p.VerticalBias;
		}
		public void Clear(int viewId, int anchor) => _connections.RemoveWhere(c => c.Item1 == viewId && c.Item2 == anchor);
		public void Connect(int startId, int startSide, int endId, int endSide) => _connections.Add((startId, startSide, endId, endSide));
		public void SetVerticalBias(int viewId, float bias) => _biases[viewId] = bias;
		/// <summary>
		/// Only vertical biases reach the layout; connections stored by Connect and Clear are never
		/// applied, unlike Android, which applies every constraint in the set.
		/// </summary>
		public void ApplyTo(ConstraintLayout layout)
		{
			for (var i = 0; i < layout.ChildCount; i++)
				if (layout.GetChildAt(i).LayoutParameters is ConstraintLayout.LayoutParams p && _biases.TryGetValue(layout.GetChildAt(i).Id, out var bias)) p.VerticalBias = bias;
		}
	}
}

namespace AndroidX.DrawerLayout.Widget
{
	public class DrawerLayout : ViewGroup
	{
		readonly HashSet<int> _open = new HashSet<int>();
		public DrawerLayout(Context context) : base(context) { }
		public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public bool IsDrawerOpen(int gravity) => _open.Contains(gravity);
		/// <summary>
		/// This stub records any gravity even when no drawer child has it; Android throws when no
		/// drawer view matches that gravity.
		/// </summary>
		public void OpenDrawer(int gravity) => _open.Add(gravity);
		public void CloseDrawer(int gravity) => _open.Remove(gravity);
		public void CloseDrawers() => _open.Clear();
	}
}

namespace AndroidX.RecyclerView.Widget
{
	public class RecyclerView : ViewGroup
	{
		public const int Horizontal = 0, Vertical = 1;
		Adapter _adapter;
		public RecyclerView(Context context) : base(context) { }
		public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public RecyclerView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }
		protected RecyclerView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public event EventHandler ChildViewAttachedToWindow, ChildViewDetachedFromWindow, InterceptTouchEvent, RequestDisallowInterceptTouchEvent, TouchEvent, RecyclerEvent;
		public LayoutManager GetLayoutManager() => _layoutManager;
		LayoutManager _layoutManager;
		public void SetLayoutManager(LayoutManager layout) { _layoutManager = layout; if (layout != null) layout.Owner = this; }
		public Adapter GetAdapter() => _adapter;
		public virtual void SetAdapter(Adapter adapter)
		{
			if (_adapter != null) _adapter.Changed -= Rebuild;
			_adapter = adapter;
			if (adapter != null) adapter.Changed += Rebuild;
			Rebuild();
		}

		/// <summary>
		/// Every item gets a new holder and view on each rebuild, with no recycling and no limit to
		/// visible items, unlike Android, which creates holders only for views on screen and reuses
		/// them.
		/// </summary>
		void Rebuild()
		{
			RemoveAllViews();
			for (var position = 0; _adapter != null && position < _adapter.ItemCount; position++)
			{
				var holder = _adapter.OnCreateViewHolder(this, _adapter.GetItemViewType(position));
				holder.AdapterPosition = position;
				_adapter.OnBindViewHolder(holder, position);
				AddView(holder.ItemView);
			}
		}

		internal override void DispatchLayout()
		{
			base.DispatchLayout();
			if (Visibility != ViewStates.Gone) _layoutManager?.OnLayoutChildren(new Recycler(), new State());
		}

		public abstract class ViewHolder : Java.Lang.Object
		{
			protected ViewHolder(View itemView) => ItemView = itemView;
			public View ItemView { get; }
			public int AdapterPosition { get; internal set; } = -1;
		}

		public abstract class Adapter : Java.Lang.Object
		{
			internal event Action Changed;
			public abstract int ItemCount { get; }
			public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
			public abstract void OnBindViewHolder(ViewHolder holder, int position);
			public virtual int GetItemViewType(int position) => 0;
			public void NotifyDataSetChanged() => Changed?.Invoke();
			/// <summary>
			/// This rebinds the whole list, the same as NotifyDataSetChanged; Android updates only
			/// the item at that position.
			/// </summary>
			public void NotifyItemChanged(int position) => Changed?.Invoke();
		}

		public abstract class LayoutManager : Java.Lang.Object
		{
			internal RecyclerView Owner;
			public int Width => Owner?.Width ?? 0;
			public int Height => Owner?.Height ?? 0;
			public int PaddingLeft => Owner?.PaddingLeft ?? 0;
			public int PaddingRight => Owner?.PaddingRight ?? 0;
			public int PaddingTop => Owner?.PaddingTop ?? 0;
			public int PaddingBottom => Owner?.PaddingBottom ?? 0;
			public virtual void OnLayoutChildren(Recycler recycler, State state) { }
		}

		public class Recycler : Java.Lang.Object { }
		public class State : Java.Lang.Object { }
	}

	public class LinearLayoutManager : RecyclerView.LayoutManager
	{
		public const int Horizontal = 0, Vertical = 1;
		public LinearLayoutManager(Context context, int orientation, bool reverseLayout) => (Orientation, ReverseLayout) = (orientation, reverseLayout);
		public int Orientation { get; }
		public bool ReverseLayout { get; }
	}

	public class GridLayoutManager : LinearLayoutManager
	{
		public GridLayoutManager(Context context, int spanCount) : base(context, Vertical, false) => SpanCount = spanCount;
		public int SpanCount { get; set; }
	}
}

namespace AndroidX.SwipeRefreshLayout.Widget
{
	public class SwipeRefreshLayout : ViewGroup
	{
		public SwipeRefreshLayout(Context context) : base(context) { }
		public SwipeRefreshLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public event EventHandler Refresh;
		public bool Refreshing { get; set; }
		public void Pull()
		{
			if (!Enabled || Refreshing) return;
			Refreshing = true;
			Refresh?.Invoke(this, EventArgs.Empty);
		}
	}
}

namespace AndroidX.Transitions
{
	public class Transition : Java.Lang.Object
	{
		public long Duration { get; private set; } = -1;
		public Transition SetDuration(long duration) { Duration = duration; return this; }
		public Transition SetInterpolator(Android.Animation.ITimeInterpolator interpolator) => this;
	}

	public class AutoTransition : Transition { }

	public static class TransitionManager
	{
		/// <summary>
		/// Does nothing in this stub; Android animates the scene root's next layout changes.
		/// </summary>
		public static void BeginDelayedTransition(ViewGroup sceneRoot) { }
		public static void BeginDelayedTransition(ViewGroup sceneRoot, Transition transition) { }
	}
}

namespace AndroidX.Browser.CustomTabs { internal static class Ns { } }
namespace AndroidX.Core.Content.PM { internal static class Ns { } }
namespace AndroidX.Fragment.App { internal static class Ns { } }
namespace AndroidX.ViewPager.Widget { internal static class Ns { } }
