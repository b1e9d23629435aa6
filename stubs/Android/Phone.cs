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

		/// <summary>The UI thread's context, set by the device when it runs.</summary>
		public static SynchronizationContext UiContext { get; set; }

		public static bool IsUiThread => UiContext == null || SynchronizationContext.Current == UiContext;

		public static void RunOnUi(Action action)
		{
			if (IsUiThread)
				action();
			else
				UiContext.Post(_ => action(), null);
		}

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
