// Stand-in of the phone itself: the state that the Android stand-ins, the library stand-ins
// (Xamarin.Essentials, Acr.UserDialogs, Plugin.Connectivity) and the device (stubs/Device) share.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;

namespace Stubs
{
	public static class Phone
	{
		/// <summary>The app's data folder (files, cache, preferences, secure storage).</summary>
		public static string DataDir { get; set; } = Path.Combine(Path.GetTempPath(), "lorrevo-phone");

		/// <summary>What the screen shows goes here, a line at a time.</summary>
		public static Action<string> Output { get; set; } = Console.WriteLine;

		public static void Show(string text) => Output?.Invoke(text);

		static bool? _networkOn;

		/// <summary>The network state: the device's once set, the machine's until then.</summary>
		public static bool NetworkOn
		{
			get => _networkOn ?? NetworkInterface.GetIsNetworkAvailable();
			set
			{
				_networkOn = value;
				NetworkChanged?.Invoke(value);
			}
		}

		public static event Action<bool> NetworkChanged;

		/// <summary>Every HttpClient of the process goes through this: direct while the network is on, to a closed port while it is off.</summary>
		sealed class Radio : System.Net.IWebProxy
		{
			public System.Net.ICredentials Credentials { get; set; }
			public Uri GetProxy(Uri destination) => new Uri("http://127.0.0.1:9/");
			public bool IsBypassed(Uri host) => NetworkOn;
		}

		static Phone() => System.Net.Http.HttpClient.DefaultProxy = new Radio();

		/// <summary>The UI thread's context, set by the device when it runs.</summary>
		public static SynchronizationContext UiContext { get; set; }

		public static bool IsUiThread => UiContext == null || SynchronizationContext.Current == UiContext;

		static readonly AsyncLocal<int> _process = new AsyncLocal<int>();
		static int _generation;

		/// <summary>Starts a new app process: what the code of earlier ones still does (their timers, tasks
		/// and awaits carry their process along) no longer reaches the phone, as their process is gone.</summary>
		public static void NewProcess() => (_process.Value, WebContentsDebugging) = (Interlocked.Increment(ref _generation), false);

		/// <summary>Whether the process's web views may be inspected from a desktop debugger.</summary>
		public static bool WebContentsDebugging { get; set; }

		/// <summary>True on a thread or task of an app process that has ended.</summary>
		public static bool Stale => _process.Value != 0 && _process.Value != Volatile.Read(ref _generation);

		public static void RunOnUi(Action action)
		{
			if (IsUiThread)
				action();
			else
				UiContext.Post(_ => action(), null);
		}

		/// <summary>The hosts of the outside Power BI sign-in that the app's web views open.</summary>
		public static readonly string[] PowerBiHosts = { "powerbi.microsoft.com", "login.microsoftonline.com" };

		/// <summary>Where the web views send requests for those hosts (their stand-in is stubs/Backend): the backend's address unless the device sets another.</summary>
		public static Uri PowerBiSignIn { get; set; } = new Uri("http://127.0.0.1:5080/");

		/// <summary>Where the app's files are (Resources/, AndroidManifest.xml): the program's folder unless the device sets it.</summary>
		public static string AppDir { get; set; } = AppContext.BaseDirectory;

		/// <summary>The environment that Android gives the app's process (PATH as on a phone).</summary>
		public static Dictionary<string, string> Environment { get; } = new Dictionary<string, string>
		{
			["PATH"] = "/product/bin:/apex/com.android.runtime/bin:/apex/com.android.art/bin:/system_ext/bin:/system/bin:/system/xbin:/odm/bin:/vendor/bin:/vendor/xbin",
		};

		/// <summary>Context.StartActivity goes here; the device replaces it with its activity stack (until then the intent is printed).</summary>
		public static Action<Android.Content.Context, Android.Content.Intent> StartActivity { get; set; } = (context, intent) => Show("intent: " + intent);

		/// <summary>Activity.Finish (false) and FinishAffinity/FinishAndRemoveTask (true) go here for the device's activity stack.</summary>
		public static Action<Android.App.Activity, bool> Finish { get; set; }

		/// <summary>Process.KillProcess on the app's own process.</summary>
		public static Action KillProcess { get; set; } = () => System.Environment.Exit(0);

		/// <summary>Posted notifications by id, in the order they were posted (the device taps them).</summary>
		public static List<Android.App.Notification> Notifications { get; } = new List<Android.App.Notification>();

		/// <summary>An open dialog: its texts, its buttons and the answer it waits for.</summary>
		public class Dialog
		{
			public string Title;
			public string Message;
			public string Ok;
			public string Cancel;
			public bool Prompt;
			public readonly TaskCompletionSource<string> Answer = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
		}

		static readonly List<Dialog> _dialogs = new List<Dialog>();

		/// <summary>The dialog on top, or null.</summary>
		public static Dialog OpenDialog
		{
			get { lock (_dialogs) return _dialogs.Count > 0 ? _dialogs[_dialogs.Count - 1] : null; }
		}

		/// <summary>Shows a dialog and waits for "ok" (its text, or "" for a plain alert), "cancel" (null) or "answer TEXT".</summary>
		public static Task<string> ShowDialog(Dialog dialog)
		{
			if (Stale)
				return dialog.Answer.Task;
			lock (_dialogs) _dialogs.Add(dialog);
			Show($"dialog: {dialog.Title} | {dialog.Message} [{dialog.Ok}{(dialog.Cancel != null ? " / " + dialog.Cancel : "")}]");
			return dialog.Answer.Task;
		}

		/// <summary>Answers the dialog on top: ok (text null), cancel (cancel true) or a typed answer.</summary>
		public static bool AnswerDialog(bool cancel, string text = null)
		{
			Dialog dialog;
			lock (_dialogs)
			{
				dialog = OpenDialog;
				if (dialog == null)
					return false;
				_dialogs.Remove(dialog);
			}
			dialog.Answer.TrySetResult(cancel ? null : text ?? "");
			return true;
		}
	}
}
