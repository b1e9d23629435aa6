// Stand-in for Android.App of Mono.Android: activities and their lifecycle, the application, notifications, the manifest attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.App
{
	public class Activity : ContextThemeWrapper
	{
		public Intent Intent { get; set; }
		public Window Window { get; } = new Window();
		public FrameLayout ContentView { get; private set; }
		public View CurrentFocus { get; internal set; }
		public bool IsFinishing { get; private set; }
		public bool IsDestroyed { get; private set; }
		public Application Application => (Application)global::Android.App.Application.Context;

		protected virtual void OnCreate(Bundle savedInstanceState) => Lifecycle(c => c.OnActivityCreated(this, savedInstanceState));
		protected virtual void OnStart() => Lifecycle(c => c.OnActivityStarted(this));
		protected virtual void OnRestart() { }
		protected virtual void OnResume() => Lifecycle(c => c.OnActivityResumed(this));
		protected virtual void OnPause() => Lifecycle(c => c.OnActivityPaused(this));
		protected virtual void OnStop() => Lifecycle(c => c.OnActivityStopped(this));
		protected virtual void OnDestroy() => Lifecycle(c => c.OnActivityDestroyed(this));
		void Lifecycle(Action<global::Android.App.Application.IActivityLifecycleCallbacks> call) => (global::Android.App.Application.Context as global::Android.App.Application)?.Dispatch(call);
		protected virtual void OnNewIntent(Intent intent) { }
		public virtual void OnBackPressed() => Finish();
		public virtual void OnWindowFocusChanged(bool hasFocus) { }
		public virtual void OnConfigurationChanged(Configuration newConfig) { }

		public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);
		public void PerformStart() => OnStart();
		public void PerformRestart() => OnRestart();
		public void PerformResume() { OnResume(); ContentView?.DispatchLayout(); OnWindowFocusChanged(true); }
		public void PerformPause() { OnWindowFocusChanged(false); OnPause(); }
		public void PerformStop() => OnStop();
		public void PerformDestroy() { OnDestroy(); ContentView?.DispatchDetached(); IsDestroyed = true; }
		public void PerformNewIntent(Intent intent) => OnNewIntent(intent);
		public void PerformConfigurationChanged(Configuration newConfig) { Resources.Configuration.Orientation = newConfig.Orientation; OnConfigurationChanged(newConfig); }

		public virtual void SetContentView(int layoutResID) => LayoutInflater.From(this).Inflate(layoutResID, NewContent(), true);
		public virtual void SetContentView(View view) => NewContent().AddView(view);
		FrameLayout NewContent()
		{
			ContentView?.DispatchDetached();
			ContentView = new FrameLayout(this) { Id = Android.Resource.Id.Content };
			ContentView.DispatchAttached();
			return ContentView;
		}

		public T FindViewById<T>(int id) where T : View => ContentView?.FindViewById<T>(id);
		public View FindViewById(int id) => FindViewById<View>(id);
		public void RunOnUiThread(Action action) => Stubs.Phone.RunOnUi(action);
		public void Finish() { IsFinishing = true; Stubs.Phone.Finish?.Invoke(this, false); }
		public void FinishAffinity() { IsFinishing = true; Stubs.Phone.Finish?.Invoke(this, true); }
		public void FinishAndRemoveTask() => FinishAffinity();
	}

	public class Application : ContextWrapper
	{
		static Application _current;
		public Application() => _current = this;
		public Application(IntPtr javaReference, JniHandleOwnership transfer) : this() { }
		/// <summary>
		/// When no Application exists, this stub constructs one, while Android always hands back
		/// the context of the running application.
		/// </summary>
		public static Context Context => _current ?? new Application();
		public static SynchronizationContext SynchronizationContext => Stubs.Phone.UiContext ?? SynchronizationContext.Current ?? new SynchronizationContext();
		public override Context ApplicationContext => this;
		public virtual void OnCreate() { }

		public interface IActivityLifecycleCallbacks
		{
			void OnActivityCreated(Activity activity, Bundle savedInstanceState);
			void OnActivityStarted(Activity activity);
			void OnActivityResumed(Activity activity);
			void OnActivityPaused(Activity activity);
			void OnActivityStopped(Activity activity);
			/// <summary>
			/// No stub path ever dispatches this callback, whereas Android calls it when an
			/// activity saves its state.
			/// </summary>
			void OnActivitySaveInstanceState(Activity activity, Bundle outState);
			void OnActivityDestroyed(Activity activity);
		}

		readonly List<IActivityLifecycleCallbacks> _lifecycleCallbacks = new List<IActivityLifecycleCallbacks>();
		public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) { lock (_lifecycleCallbacks) _lifecycleCallbacks.Add(callback); }
		internal void Dispatch(Action<IActivityLifecycleCallbacks> call) { IActivityLifecycleCallbacks[] all; lock (_lifecycleCallbacks) all = _lifecycleCallbacks.ToArray(); foreach (var c in all) call(c); }
	}

	public class Service : ContextWrapper { }

	public class Dialog : Java.Lang.Object
	{
		/// <summary>
		/// Show does nothing in this stub; Android puts the dialog on screen.
		/// </summary>
		public virtual void Show() { }
	}

	public class Notification : Java.Lang.Object
	{
		public string ChannelId, Title, Text;
		public int SmallIcon, Id;
		public bool AutoCancel;
		public PendingIntent ContentIntent;
		public override string ToString() => $"{Title} | {Text}";
	}

	public enum NotificationImportance { None = 0, Min = 1, Low = 2, Default = 3, High = 4 }

	public class NotificationChannel : Java.Lang.Object
	{
		public NotificationChannel(string id, string name, NotificationImportance importance) => (Id, Name, Importance) = (id, name, importance);
		public string Id { get; }
		public string Name { get; }
		public NotificationImportance Importance { get; }
		public string Description { get; set; }
	}

	public class NotificationManager : Java.Lang.Object
	{
		static string ChannelsFile => Path.Combine(Stubs.Phone.DataDir, "notification_channels");
		static HashSet<string> Channels => new HashSet<string>(File.Exists(ChannelsFile) ? File.ReadAllLines(ChannelsFile) : new string[0]);

		public void CreateNotificationChannel(NotificationChannel channel)
		{
			lock (Stubs.Phone.Notifications)
			{
				// An existing channel is left as it is, whereas Android updates its name and
				// description while keeping the rest.
				if (Channels.Contains(channel.Id)) return;
				Directory.CreateDirectory(Stubs.Phone.DataDir);
				File.AppendAllLines(ChannelsFile, new[] { channel.Id });
			}
		}

		public void Notify(int id, Notification notification)
		{
			lock (Stubs.Phone.Notifications)
			{
				if (Build.VERSION.SdkInt >= BuildVersionCodes.O && !Channels.Contains(notification.ChannelId)) return;
				notification.Id = id;
				Stubs.Phone.Notifications.RemoveAll(n => n.Id == id);
				Stubs.Phone.Notifications.Add(notification);
				Stubs.Phone.Show($"notification {Stubs.Phone.Notifications.Count - 1}: {notification}");
			}
		}
	}

	[Flags] public enum PendingIntentFlags { OneShot = 0x40000000, Immutable = 0x4000000, UpdateCurrent = 0x8000000 }

	public class PendingIntent : Java.Lang.Object
	{
		readonly Context _context;
		readonly PendingIntentFlags _flags;
		bool _sent;
		PendingIntent(Context context, Intent intent, PendingIntentFlags flags) => (_context, Intent, _flags) = (context, intent, flags);
		public Intent Intent { get; }
		// As on Android, a request code and intent (extras aside) that match a live pending intent get that one back;
		// a one-shot one is gone once sent.
		static readonly List<(int Code, PendingIntent Pending)> Live = new List<(int, PendingIntent)>();
		public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
		{
			lock (Live)
			{
				var same = Live.FirstOrDefault(l => l.Code == requestCode && (l.Pending.Intent.Action, l.Pending.Intent.DataString, l.Pending.Intent.Type, l.Pending.Intent.Package, l.Pending.Intent.Component)
					== (intent.Action, intent.DataString, intent.Type, intent.Package, intent.Component) && l.Pending.Intent.Categories.SequenceEqual(intent.Categories)).Pending;
				// A matching live intent comes back unchanged even with UpdateCurrent, which on
				// Android replaces its extras with those of the new intent.
				if (same != null) return same;
				Live.Add((requestCode, new PendingIntent(context, intent, flags)));
				return Live[^1].Pending;
			}
		}
		public void Send()
		{
			// This stub throws InvalidOperationException, while Android throws
			// PendingIntent.CanceledException for a canceled one-shot intent.
			if (_sent && _flags.HasFlag(PendingIntentFlags.OneShot)) throw new InvalidOperationException("PendingIntent canceled");
			_sent = true;
			if (_flags.HasFlag(PendingIntentFlags.OneShot)) lock (Live) Live.RemoveAll(l => l.Pending == this);
			_context.StartActivity(new Intent(Intent).AddFlags(ActivityFlags.NewTask));
		}
	}

	public class DownloadManager : Java.Lang.Object
	{
		public class Query : Java.Lang.Object
		{
			internal long[] Ids = new long[0];
			public Query SetFilterById(params long[] ids) { Ids = ids; return this; }
		}
		sealed class EmptyCursor : Java.Lang.Object, Android.Database.ICursor
		{
			public bool MoveToFirst() => false;
			public int GetColumnIndex(string columnName) => -1;
			public string GetString(int columnIndex) => throw new IndexOutOfRangeException("CursorIndexOutOfBoundsException: Index -1 requested, with a size of 0");
			public void Close() { }
		}
		public string GetMimeTypeForDownloadedFile(long id) => null;
		/// <summary>
		/// Every query gives an empty cursor and every MIME type is null, so no download is ever
		/// found, unlike a real DownloadManager.
		/// </summary>
		public Android.Database.ICursor InvokeQuery(Query query) => new EmptyCursor();
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public string Theme { get; set; }
		public string Icon { get; set; }
		public bool MainLauncher { get; set; }
		public bool NoHistory { get; set; }
		public LaunchMode LaunchMode { get; set; }
		public ScreenOrientation ScreenOrientation { get; set; }
		public ConfigChanges ConfigurationChanges { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)] public sealed class ApplicationAttribute : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class ServiceAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute(string[] actions) => Actions = actions;
		public string[] Actions { get; }
		public string[] Categories { get; set; }
		public string[] DataSchemes { get; set; }
		public string DataScheme { get; set; }
		public string DataHost { get; set; }
		public string DataPath { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class MetaDataAttribute : Attribute
	{
		public MetaDataAttribute(string name) => Name = name;
		public string Name { get; }
		public string Resource { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class UsesLibraryAttribute : Attribute
	{
		public UsesLibraryAttribute(string name) => Name = name;
		public string Name { get; }
		public bool Required { get; set; }
	}
}
