// Stand-in for the Android device's own part: creates the app's Application and launcher activity, runs the UI thread and the activity stack, shows the screen and takes the user's input.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Text.Method;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AndroidX.DrawerLayout.Widget;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using Firebase.Iid;
using Firebase.Messaging;

namespace Stubs.Device
{
	/// <summary>The UI thread: runs what is posted to it, one at a time, in order.</summary>
	sealed class UiLoop : SynchronizationContext
	{
		readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
		readonly Thread _thread;
		int _pending;

		public UiLoop()
		{
			_thread = new Thread(() =>
			{
				SetSynchronizationContext(this);
				foreach (var action in _queue.GetConsumingEnumerable())
				{
					// An exception from a posted action is printed and handed to the AppDomain
					// handlers, and the loop then goes on to the next action; on Android an
					// exception left uncaught on the main thread ends the app's process.
					try { action(); }
					catch (Exception e) { Device.Crash(e); }
					finally { Interlocked.Decrement(ref _pending); }
				}
			}) { IsBackground = true, Name = "main" };
			_thread.Start();
		}

		public bool Idle => Volatile.Read(ref _pending) == 0;
		public void Stop() => _queue.CompleteAdding();
		public override SynchronizationContext CreateCopy() => this;

		public override void Post(SendOrPostCallback d, object state)
		{
			// After the app ended, what is posted to its UI thread, or by an ended process, is dropped.
			if (Phone.Stale) return;
			Interlocked.Increment(ref _pending);
			try { if (!_queue.TryAdd(() => d(state))) Interlocked.Decrement(ref _pending); }
			catch (InvalidOperationException) { Interlocked.Decrement(ref _pending); }
		}

		public override void Send(SendOrPostCallback d, object state) => Run(() => { d(state); return 0; });

		/// <summary>Runs the function on the UI thread and waits for its result.</summary>
		public T Run<T>(Func<T> func)
		{
			if (Thread.CurrentThread == _thread) return func();
			var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
			Interlocked.Increment(ref _pending);
			if (!_queue.TryAdd(() => { try { done.SetResult(func()); } catch (Exception e) { done.SetException(e); } }))
				throw new InvalidOperationException("the app is not running");
			try { return done.Task.GetAwaiter().GetResult(); }
			catch (Exception e) { ExceptionDispatchInfo.Capture(e).Throw(); throw; }
		}
	}

	/// <summary>The phone: start it with the command-line options, then Run input lines.</summary>
	public sealed class Device : IDisposable
	{
		readonly UiLoop _ui = new UiLoop();
		readonly List<Activity> _stack = new List<Activity>();
		// C created, S started (paused), R resumed, T stopped.
		readonly Dictionary<Activity, char> _state = new Dictionary<Activity, char>();
		readonly List<string> _lines = new List<string>();
		readonly TaskCompletionSource<bool> _ended = new TaskCompletionSource<bool>();
		readonly Assembly _app = typeof(LorreVo.Droid.MainApplicationDroid).Assembly;
		readonly Dictionary<int, string> _names;
		bool _foreground;
		// Set when the app closed all of its activities itself (its task is gone): until the user starts it again, its own activity starts are blocked, as Android blocks starts from the background.
		volatile bool _closed;
		Type _launcher;

		// As on Android, what no thread of the app catches reaches the AppDomain's handlers; the device prints it and keeps running.
		static Device() => ExceptionHandling.SetUnhandledExceptionHandler(e => { Crash(e); return true; });

		internal static void Crash(Exception e)
		{
			Phone.Show("crash: " + e);
			ExceptionHandling.RaiseAppDomainUnhandledExceptionEvent(e);
		}

		Device()
		{
			_names = _app.GetType("LorreVo.Droid.Resource+Id").GetFields().GroupBy(f => (int)f.GetValue(null)).ToDictionary(g => g.Key, g => g.First().Name);
			_launcher = _app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
		}

		/// <summary>Ends when the app's process is killed or the user quits.</summary>
		public Task Ended => _ended.Task;

		public IReadOnlyList<string> Lines { get { lock (_lines) return _lines.ToList(); } }

		public Activity Top => _ui.Run(() => _stack.LastOrDefault());

		public string TopName => Top?.GetType().Name;

		/// <summary>Options: --data FOLDER, --link URL, --extra KEY=VALUE (repeatable), --tablet, --power-bi URL; --backend starts stubs/Backend in this process (with --oauth-only, --app-version X.Y.Z).</summary>
		public static Device Start(params string[] args)
		{
			string Arg(string name) => Array.IndexOf(args, name) is int i && i >= 0 && i + 1 < args.Length ? args[i + 1] : null;
			var device = new Device();
			Phone.Output = device.Print;
			if (Arg("--data") is string data) Phone.DataDir = System.IO.Path.GetFullPath(data);
			if (Arg("--power-bi") is string powerBi) Phone.PowerBiSignIn = new System.Uri(powerBi);
			if (args.Contains("--backend"))
				device.Print("backend: " + string.Join(", ", Backend.Server.StartAsync(args.Where(a => a == "--oauth-only" || a == "--app-version" || Arg("--app-version") == a).ToArray()).GetAwaiter().GetResult().Urls));
			Phone.UiContext = device._ui;
			Phone.StartActivity = (from, intent) => { if (!Phone.Stale) device.StartActivity(from, intent); };
			Phone.Finish = (activity, all) => device._ui.Post(_ => device.Remove(activity, all), null);
			Phone.KillProcess = () => { if (!Phone.Stale) device.End("app process killed"); };
			// The idiom is fixed by the --tablet option alone, where Xamarin.Essentials reads it
			// from the device itself.
			Xamarin.Essentials.DeviceInfo.Idiom = args.Contains("--tablet") ? Xamarin.Essentials.DeviceIdiom.Tablet : Xamarin.Essentials.DeviceIdiom.Phone;
			Phone.NetworkOn = true;
			// The phone's locale, which the app reads as the device's language and region.
			System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = new System.Globalization.CultureInfo("en-US");
			var intent = Arg("--link") is string link ? new Intent(Intent.ActionView, Android.Net.Uri.Parse(link)).AddCategory(Intent.CategoryBrowsable) : null;
			for (var i = 0; i < args.Length - 1; i++)
				if (args[i] == "--extra" && args[i + 1].IndexOf('=') is int eq && eq > 0) (intent ??= device.LauncherIntent()).PutExtra(args[i + 1][..eq], args[i + 1][(eq + 1)..]);
			device._ui.Run(() => { device.NewProcess(args.Contains("--tablet"), intent); return 0; });
			device.Settle();
			return device;
		}

		/// <summary>A new process of the app: MvvmCross and the phone forget the last one, the Application is created, then the intent (the launcher's by default) is started.</summary>
		void NewProcess(bool tablet, Intent intent)
		{
			Phone.NewProcess();
			MvvmCross.Platforms.Android.Core.MvxAndroidSetup.Reset();
			_closed = false;
			while (Phone.AnswerDialog(true)) { }
			Phone.Notifications.Clear();
			// The last process's objects are gone, so nothing is subscribed to the app's static events.
			foreach (var e in AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetName().Name.StartsWith("LorreVo.")).SelectMany(a => a.GetTypes()).SelectMany(t => t.GetEvents(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)))
				e.DeclaringType.GetField(e.Name, BindingFlags.Static | BindingFlags.NonPublic)?.SetValue(null, null);
			// The Application is constructed here over a zero handle and its OnCreate is called
			// directly, where on Android the runtime creates the Application and calls OnCreate
			// before any activity of the process starts.
			new LorreVo.Droid.MainApplicationDroid(IntPtr.Zero, JniHandleOwnership.DoNotTransfer).OnCreate();
			var screen = Application.Context.Resources.DisplayMetrics;
			// A tablet gets a fixed 1600×2560 screen at density 2, and otherwise the metrics are
			// left as they are; a real device reports its own display.
			if (tablet) (screen.WidthPixels, screen.HeightPixels, screen.Density) = (1600, 2560, 2f);
			StartActivity(Application.Context, (intent ?? LauncherIntent()).AddFlags(ActivityFlags.NewTask));
		}

		/// <summary>Where the screen is printed; the app's own console output (its logcat) goes nowhere.</summary>
		public static System.IO.TextWriter Display { get; set; } = Console.Out;

		void Print(string line)
		{
			if (Phone.Stale) return;
			lock (_lines) _lines.Add(line);
			Display.WriteLine(line);
		}

		void End(string why)
		{
			if (!_ended.TrySetResult(true)) return;
			Print(why);
			_ui.Stop();
			Phone.UiContext = null;
		}

		public void Dispose() => End("bye");

		Intent LauncherIntent() => new Intent(Application.Context, _launcher) { Action = Intent.ActionMain }.AddCategory(Intent.CategoryLauncher);

		/// <summary>Waits until the condition (checked on the UI thread) holds; false after the timeout.</summary>
		public bool WaitUntil(Func<Device, bool> condition, int timeoutMs = 30000)
		{
			var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
			while (!Ended.IsCompleted && !_ui.Run(() => condition(this)))
			{
				if (DateTime.UtcNow > end) return false;
				Thread.Sleep(50);
			}
			return !Ended.IsCompleted;
		}

		/// <summary>Waits until the app is quiet (nothing queued on the UI thread or the thread pool, nothing printed) for a moment, at most two seconds.</summary>
		void Settle()
		{
			var end = DateTime.UtcNow.AddSeconds(2);
			int count;
			do { count = Lines.Count; Thread.Sleep(100); }
			while ((Lines.Count != count || !_ui.Idle || ThreadPool.PendingWorkItemCount > 0) && DateTime.UtcNow < end && !Ended.IsCompleted);
		}

		#region Activity stack (UI thread)

		char State(Activity a) => _state.TryGetValue(a, out var s) ? s : 'D';

		void Up(Activity a)
		{
			var s = State(a);
			if (s == 'T') a.PerformRestart();
			if (s == 'T' || s == 'C') a.PerformStart();
			_state[a] = 'R';
			_foreground = true;
			if (s == 'R') return;
			a.PerformResume();
			Phone.Show("activity: " + a.GetType().Name);
		}

		void Down(Activity a, bool stop)
		{
			if (State(a) == 'R') { _state[a] = 'S'; a.PerformPause(); }
			if (stop && State(a) == 'S') { _state[a] = 'T'; a.PerformStop(); }
		}

		void Leave(Activity a)
		{
			Down(a, true);
			if (a.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true) Destroy(a);
		}

		void Destroy(Activity a)
		{
			if (!_stack.Contains(a)) return;
			Down(a, true);
			_stack.Remove(a);
			_state.Remove(a);
			a.PerformDestroy();
			if (_stack.Count == 0) Phone.Show("activity: none (home screen)");
		}

		/// <summary>
		/// An intent that names a component goes to that class; any other goes only to an activity
		/// of this app whose intent filter has its action and scheme, and its host unless the
		/// filter names none. An intent with no data resolves to nothing. Android also checks
		/// categories, paths and types, resolves intents that carry no data, and can match other
		/// apps' activities.
		/// </summary>
		Type Resolve(Intent intent) => intent.Component ?? (intent.Data == null ? null : _app.GetTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t)
			&& t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action)
				&& (f.DataScheme == intent.Data.Scheme || f.DataSchemes?.Contains(intent.Data.Scheme) == true)
				&& (f.DataHost == null || f.DataHost == intent.Data.Host))));

		/// <summary>Context.StartActivity: an activity of the app opens on the UI thread; an intent for another app is printed.</summary>
		void StartActivity(Context from, Intent intent)
		{
			var type = Resolve(intent);
			if (type != null && _closed)
				Phone.Show("blocked (the app closed its task): " + intent);
			else if (type != null)
				_ui.Post(_ => Launch(type, intent), null);
			else if (intent.Package == Application.Context.PackageName)
				throw new ActivityNotFoundException("No Activity found to handle " + intent);
			else
				Phone.Show("leaves the app: " + intent);
		}

		void Launch(Type type, Intent intent)
		{
			var mode = type.GetCustomAttribute<ActivityAttribute>()?.LaunchMode;
			var prev = _stack.LastOrDefault();
			var old = intent.Flags.HasFlag(ActivityFlags.NewTask | ActivityFlags.ClearTask) ? _stack.ToList() : new List<Activity>();
			var existing = old.Count > 0 ? null : mode == LaunchMode.SingleTask ? _stack.LastOrDefault(a => a.GetType() == type)
				: (mode == LaunchMode.SingleTop || intent.Flags.HasFlag(ActivityFlags.SingleTop)) && prev?.GetType() == type ? prev : null;
			if (prev != null) Down(prev, false);
			if (existing != null)
			{
				old = _stack.Skip(_stack.IndexOf(existing) + 1).ToList();
				if (State(existing) == 'T') { existing.PerformRestart(); existing.PerformStart(); _state[existing] = 'S'; }
				existing.PerformNewIntent(intent);
				Up(existing);
			}
			else
			{
				var activity = (Activity)Activator.CreateInstance(type);
				activity.Intent = intent;
				_stack.Add(activity);
				_state[activity] = 'C';
				// A new activity is always created with no saved state, so it never gets back a
				// state saved by an earlier process, as Android gives it when it recreates an
				// activity after its process was killed.
				activity.PerformCreate(null);
				if (activity.IsFinishing) return;
				Up(activity);
			}
			foreach (var a in Enumerable.Reverse(old)) Destroy(a);
			if (prev != null && _stack.Contains(prev) && prev != _stack.Last()) Leave(prev);
		}

		/// <summary>Activity.Finish (or all of the task): the one below comes back when the top goes.</summary>
		void Remove(Activity activity, bool all)
		{
			if (!_stack.Contains(activity)) return;
			var gone = all ? _stack.ToList() : new List<Activity> { activity };
			_closed = all;
			if (activity == _stack.Last())
			{
				Down(activity, false);
				if (_stack.Except(gone).LastOrDefault() is Activity next && _foreground) Up(next);
			}
			foreach (var a in Enumerable.Reverse(gone)) Destroy(a);
		}

		#endregion

		#region Screen

		string Name(View v) => _names.TryGetValue(v.Id, out var name) ? name : null;

		static bool Shown(View v)
		{
			for (; v != null; v = v.Parent as View)
				if (v.Visibility != ViewStates.Visible || v.Parent is DrawerLayout d && !d.IsDrawerOpen((int)GravityFlags.Right)) return false;
			return true;
		}

		static string Text(TextView t) => t.TransformationMethod == PasswordTransformationMethod.Instance ? new string('•', t.Text.Length) : t.Text;

		static IEnumerable<View> Tree(View v) => new[] { v }.Concat(v is ViewGroup g ? Enumerable.Range(0, g.ChildCount).SelectMany(i => Tree(g.GetChildAt(i))) : Enumerable.Empty<View>());

		string Screen()
		{
			var top = _stack.LastOrDefault();
			var text = new StringBuilder(top == null ? "screen: home (the app shows nothing)" : "screen: " + top.GetType().Name + (_foreground ? "" : " (in the background)"));
			foreach (var v in top?.ContentView == null ? Enumerable.Empty<View>() : Tree(top.ContentView).Where(v => Name(v) != null))
			{
				text.Append($"\n  {v.GetType().Name} {Name(v)}");
				if (v is TextView t) text.Append(t.Text.Length > 0 || t.Hint == null ? $" \"{Text(t)}\"" : $" hint \"{t.Hint}\"");
				if (v is CompoundButton c) text.Append(c.Checked ? " checked" : " unchecked");
				text.Append(Shown(v) ? "" : v.Visibility == ViewStates.Visible ? " hidden" : " " + v.Visibility.ToString().ToLowerInvariant());
				if (!v.Enabled) text.Append(" disabled");
				if (v is DrawerLayout d) text.Append(d.IsDrawerOpen((int)GravityFlags.Right) ? " open" : " closed");
				if (v is WebView w) text.Append($" url={w.Url} page=\"{w.PageText}\"");
				if (v is RecyclerView r)
					for (var i = 0; i < r.ChildCount; i++)
						text.Append($"\n    item {i}: " + string.Join(" | ", Tree(r.GetChildAt(i)).OfType<TextView>().Where(x => Shown(x) && x.Text.Length > 0).Select(Text)));
			}
			if (Phone.OpenDialog is Phone.Dialog dialog)
				text.Append($"\n  dialog: {dialog.Title} | {dialog.Message} [{dialog.Ok}{(dialog.Cancel != null ? " / " + dialog.Cancel : "")}]{(dialog.Prompt ? " (answer TEXT)" : "")}");
			return text.ToString();
		}

		T Find<T>(string name) where T : View
		{
			var view = _stack.LastOrDefault()?.ContentView is View root ? Tree(root).Where(v => Name(v) == name).OrderBy(v => !Shown(v)).FirstOrDefault() : null;
			if (view == null || !Shown(view)) throw new InvalidOperationException($"no {name} shown");
			return view as T ?? throw new InvalidOperationException($"{name} is a {view.GetType().Name}");
		}

		#endregion

		#region Input

		/// <summary>Runs one input line; returns what the device printed meanwhile (until the app is quiet).</summary>
		public string Run(string line)
		{
			var from = Lines.Count;
			var words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
			var rest = words.Length > 1 ? words[1].Trim() : "";
			string[] Two() => rest.Split(' ', 2) is var p && p.Length == 2 ? p : throw new ArgumentException("usage: " + words[0] + " ID TEXT");
			try
			{
				switch (words.FirstOrDefault())
				{
					case null: break;
					case "screen": Print(_ui.Run(Screen)); break;
					case "tap": _ui.Run(() => { Find<View>(rest).Tap(); return 0; }); break;
					case "type": _ui.Run(() => Find<TextView>(Two()[0]).Text = Two()[1]); break;
					case "item": _ui.Run(() => { Find<RecyclerView>(Two()[0]).GetChildAt(int.Parse(Two()[1]))?.Tap(); return 0; }); break;
					case "pull": _ui.Run(() => { Find<SwipeRefreshLayout>(rest).Pull(); return 0; }); break;
					case "link": _ui.Run(() => { Find<WebView>(Two()[0]).FollowLink(Two()[1]); return 0; }); break;
					case "back": _ui.Run(() => { _stack.LastOrDefault()?.OnBackPressed(); return 0; }); break;
					case "ok": case "cancel": case "answer":
						if (!Phone.AnswerDialog(words[0] == "cancel", words[0] == "answer" ? rest : null)) Print("no dialog open");
						break;
					case "open":
						_ui.Run(() => { _closed = false; StartActivity(Application.Context, new Intent(Intent.ActionView, Android.Net.Uri.Parse(rest)).AddCategory(Intent.CategoryBrowsable).AddFlags(ActivityFlags.NewTask)); return 0; });
						break;
					case "push":
						var pairs = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=', 2)).Where(p => p.Length == 2).ToDictionary(p => p[0], p => p[1]);
						pairs.Remove("title", out var title);
						pairs.Remove("body", out var body);
						Task.Run(() => Service<FirebaseMessagingService>().OnMessageReceived(new RemoteMessage(pairs, title, body))).GetAwaiter().GetResult();
						break;
					case "notification":
						_ui.Run(() =>
						{
							var n = Phone.Notifications[int.Parse(rest)];
							_closed = false;
							if (n.AutoCancel) Phone.Notifications.Remove(n);
							n.ContentIntent?.Send();
							return 0;
						});
						break;
					case "token":
						FirebaseInstanceId.Instance.Token = rest;
						Task.Run(() => Service<FirebaseInstanceIdService>().OnTokenRefresh()).GetAwaiter().GetResult();
						break;
					case "network": Phone.NetworkOn = rest == "on"; Print("network " + (Phone.NetworkOn ? "on" : "off")); break;
					case "home":
						_ui.Run(() => { if (_stack.LastOrDefault() is Activity a) Leave(a); _foreground = false; return 0; });
						Print("home screen");
						break;
					case "launch":
						_ui.Run(() =>
						{
							if (_stack.Count == 0) NewProcess(Xamarin.Essentials.DeviceInfo.Idiom == Xamarin.Essentials.DeviceIdiom.Tablet, null);
							else Up(_stack.Last());
							return 0;
						});
						break;
					case "wait": Thread.Sleep(int.Parse(rest)); break;
					case "quit": End("bye"); break;
					default: Print("unknown: " + words[0] + " (screen, tap, type, item, pull, link, back, ok, cancel, answer, open, push, notification, token, network, home, launch, wait, quit)"); break;
				}
			}
			catch (Exception e)
			{
				Print($"error: {e.GetType().Name}: {e.Message}");
			}
			Settle();
			return string.Join("\n", Lines.Skip(from));
		}

		/// <summary>
		/// Each call makes a new instance of the app's first type that derives from T and does not
		/// call its OnCreate, where Android calls a service's OnCreate before handing it any work.
		/// </summary>
		T Service<T>() where T : class => (T)Activator.CreateInstance(_app.GetTypes().First(t => typeof(T).IsAssignableFrom(t)));

		#endregion
	}

	static class Program
	{
		static int Main(string[] args)
		{
			Device.Display = Console.Out;
			Console.SetOut(System.IO.TextWriter.Null);
			var device = Device.Start(args);
			while (!device.Ended.IsCompleted)
			{
				var read = Task.Run(Console.In.ReadLine);
				if (Task.WaitAny(read, device.Ended) == 1 || read.Result == null) break;
				device.Run(read.Result);
			}
			return 0;
		}
	}
}
