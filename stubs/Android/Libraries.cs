// Stand-in for the other Android libraries: Lottie, Tooltips, Firebase messaging, App Center, FFImageLoading, Material and Flexbox namespaces.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Android.Animation;
using Android.App;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;

namespace Com.Airbnb.Lottie
{
	public class LottieAnimationView : AppCompatImageView
	{
		sealed class Clock : Animator { internal override void Run() { } }
		const float FramesPerSecond = 60, CompositionFrames = 120;
		readonly List<Animator.IAnimatorListener> _listeners = new List<Animator.IAnimatorListener>();
		readonly Clock _clock = new Clock();
		int _run;
		bool _autoPlay;

		public LottieAnimationView(Context context) : base(context) { }
		public LottieAnimationView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public LottieAnimationView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }

		public float Speed { get; set; } = 1;
		public bool IsAnimating { get; private set; }
		public bool Loop { get; set; }
		public float MinFrame { get; private set; }
		public float MaxFrame { get; private set; } = CompositionFrames;
		public float Progress { get; set; }
		public int Frame { get => (int)(Progress * CompositionFrames); set => Progress = value / CompositionFrames; }

		internal override void Apply(AttributeSet attrs)
		{
			base.Apply(attrs);
			Loop = attrs?.App("lottie_loop") == "true";
			_autoPlay = attrs?.App("lottie_autoPlay") == "true";
		}

		protected override void OnAttachedToWindow() { base.OnAttachedToWindow(); if (_autoPlay && !IsAnimating) PlayAnimation(); }
		public void AddAnimatorListener(Animator.IAnimatorListener listener) => _listeners.Add(listener);
		public void SetMinAndMaxFrame(int minFrame, int maxFrame) => (MinFrame, MaxFrame) = (minFrame, maxFrame);
		public void PauseAnimation() { _run++; IsAnimating = false; }

		public void PlayAnimation()
		{
			var run = ++_run;
			IsAnimating = true;
			foreach (var listener in _listeners.ToArray()) listener.OnAnimationStart(_clock);
			if (Loop) return;
			var milliseconds = (int)(System.Math.Abs(MaxFrame - MinFrame) / FramesPerSecond / System.Math.Max(Speed, 0.01f) * 1000);
			Task.Delay(milliseconds).ContinueWith(_ => Application.SynchronizationContext.Post(__ =>
			{
				if (run != _run) return;
				IsAnimating = false;
				Progress = 1;
				foreach (var listener in _listeners.ToArray()) listener.OnAnimationEnd(_clock);
			}, null));
		}
	}
}

namespace Com.Tomergoldst.Tooltips
{
	public class ToolTip : Java.Lang.Object
	{
		public const int PositionAbove = 0, PositionBelow = 1, PositionLeftTo = 3, PositionRightTo = 4;
		public const int AlignCenter = 0, AlignLeft = 1, AlignRight = 2;
		internal Context Context;
		internal View Anchor;
		internal ViewGroup Root;
		internal string Message;
		internal int Position, Align, OffsetX, OffsetY, TextSize = 14, BackgroundColor;

		public class Builder : Java.Lang.Object
		{
			readonly ToolTip _tip = new ToolTip();
			public Builder(Context context, View anchorView, ViewGroup root, string message, int position) =>
				(_tip.Context, _tip.Anchor, _tip.Root, _tip.Message, _tip.Position) = (context, anchorView, root, message, position);
			public Builder SetBackgroundColor(int color) { _tip.BackgroundColor = color; return this; }
			public Builder SetOffsetX(int offset) { _tip.OffsetX = offset; return this; }
			public Builder SetOffsetY(int offset) { _tip.OffsetY = offset; return this; }
			public Builder SetAlign(int align) { _tip.Align = align; return this; }
			public Builder SetTextSize(int size) { _tip.TextSize = size; return this; }
			public ToolTip Build() => _tip;
		}
	}

	public class ToolTipsManager : Java.Lang.Object
	{
		readonly Dictionary<View, View> _shown = new Dictionary<View, View>();

		public View Show(ToolTip tip)
		{
			if (tip.Anchor == null || tip.Root == null || _shown.ContainsKey(tip.Anchor)) return null;
			var view = new TextView(tip.Context) { Text = tip.Message, LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent) };
			view.SetBackgroundColor(new Android.Graphics.Color(tip.BackgroundColor));
			tip.Root.AddView(view);
			_shown[tip.Anchor] = view;
			Stubs.Phone.Show("tooltip: " + tip.Message);
			return view;
		}

		public bool FindAndDismiss(View anchorView)
		{
			if (anchorView == null || !_shown.Remove(anchorView, out var view)) return false;
			(view.Parent as ViewGroup)?.RemoveView(view);
			return true;
		}
	}
}

namespace Firebase.Messaging
{
	public class FirebaseMessagingService : Service
	{
		public virtual void OnMessageReceived(RemoteMessage message) { }
	}

	public class RemoteMessage : Java.Lang.Object
	{
		readonly Notification _notification;
		public RemoteMessage(IDictionary<string, string> data, string title = null, string body = null)
		{
			Data = data ?? new Dictionary<string, string>();
			if (title != null || body != null) _notification = new Notification(title, body);
		}
		public IDictionary<string, string> Data { get; }
		public Notification GetNotification() => _notification;

		public class Notification : Java.Lang.Object
		{
			internal Notification(string title, string body) => (Title, Body) = (title, body);
			public string Title { get; }
			public string Body { get; }
		}
	}
}

namespace Firebase.Iid
{
	public class FirebaseInstanceIdService : Service
	{
		public virtual void OnTokenRefresh() { }
	}

	public class FirebaseInstanceId : Java.Lang.Object
	{
		public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();
		public string Token { get; set; }
	}
}

namespace Microsoft.AppCenter
{
	public static class AppCenter
	{
		public static bool Configured { get; private set; }
		public static Type[] Services { get; private set; } = new Type[0];
		public static void Start(string appSecret, params Type[] services) => (Configured, Services) = (!string.IsNullOrEmpty(appSecret), services);
	}
}

namespace Microsoft.AppCenter.Analytics { public class Analytics { } }
namespace Microsoft.AppCenter.Crashes { public class Crashes { } }

namespace FFImageLoading
{
	public interface IImageService { void Initialize(Config.Configuration configuration); }

	public class ImageService : IImageService
	{
		public static IImageService Instance { get; } = new ImageService();
		public Config.Configuration Configuration { get; private set; } = new Config.Configuration();
		public void Initialize(Config.Configuration configuration) => Configuration = configuration;
	}
}

namespace FFImageLoading.Config
{
	public class Configuration
	{
		public HttpClient HttpClient { get; set; } = new HttpClient();
	}
}

namespace FFImageLoading.Cross
{
	/// <summary>Fetches ImagePath with the configured HttpClient; once fetched it shows a drawable named after the file, none before or on failure.</summary>
	public class MvxCachedImageView : ImageView
	{
		string _path;
		public MvxCachedImageView(Context context) : base(context) { }
		public MvxCachedImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public string ImagePath
		{
			get => _path;
			set
			{
				_path = value;
				SetImageDrawable(null);
				if (string.IsNullOrEmpty(value) || !Stubs.Phone.NetworkOn)
					return;
				((ImageService)ImageService.Instance).Configuration.HttpClient.GetByteArrayAsync(value).ContinueWith(t =>
				{
					// A failed load shows no image and raises nothing: its fault is observed here.
					if (t.Exception == null && t.IsCompletedSuccessfully && _path == value)
						Stubs.Phone.RunOnUi(() => SetImageDrawable(new Android.Graphics.Drawables.Drawable(new Uri(value).Segments[^1])));
				});
			}
		}
	}
}

namespace Google.Android.Material.ProgressIndicator { internal static class Ns { } }
namespace Google.Android.Material.Tabs { internal static class Ns { } }
namespace Google.Android.FlexboxLayout { internal static class Ns { } }
