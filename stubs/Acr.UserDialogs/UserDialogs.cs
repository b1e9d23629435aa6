// Stand-in for Acr.UserDialogs: alerts and prompts shown on the device screen (Stubs.Phone) and answered through its input.
using System;
using System.Threading;
using System.Threading.Tasks;
using Stubs;

namespace Acr.UserDialogs
{
	public enum InputType { Default }

	public class AlertConfig
	{
		public string Title { get; set; }
		public string Message { get; set; }
		public string OkText { get; set; }
	}

	public class PromptResult
	{
		public PromptResult(bool ok, string value) { Ok = ok; Value = value; }
		public bool Ok { get; }
		public string Value { get; }
	}

	public interface IUserDialogs
	{
		IDisposable Alert(string message, string title = null, string okText = null);
		Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null);
		Task AlertAsync(AlertConfig config, CancellationToken? cancelToken = null);
		Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null, string placeholder = "", InputType inputType = InputType.Default, CancellationToken? cancelToken = null);
	}

	public static class UserDialogs
	{
		public static IUserDialogs Instance { get; } = new PhoneDialogs();

		// The dialogs go to Stubs.Phone, so there is nothing to attach to.
		public static void Init(Android.App.Application application) { }

		class PhoneDialogs : IUserDialogs
		{
			public IDisposable Alert(string message, string title = null, string okText = null)
			{
				var dialog = new Phone.Dialog { Title = title, Message = message, Ok = okText ?? "OK" };
				Phone.ShowDialog(dialog);
				return new Dismiss(dialog);
			}

			/// <summary>
			/// The cancel token is ignored in this stub, unlike Acr.UserDialogs, which closes the
			/// dialog when the token is canceled.
			/// </summary>
			public Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null)
				=> Phone.ShowDialog(new Phone.Dialog { Title = title, Message = message, Ok = okText ?? "OK" });

			public Task AlertAsync(AlertConfig config, CancellationToken? cancelToken = null)
				=> AlertAsync(config.Message, config.Title, config.OkText, cancelToken);

			public async Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null, string placeholder = "", InputType inputType = InputType.Default, CancellationToken? cancelToken = null)
			{
				// The placeholder is appended to the message here, where Acr.UserDialogs shows it
				// as a hint inside the input field.
				var text = await Phone.ShowDialog(new Phone.Dialog { Title = title, Message = string.IsNullOrEmpty(placeholder) ? message : $"{message} ({placeholder})", Ok = okText ?? "OK", Cancel = cancelText ?? "Cancel", Prompt = true }).ConfigureAwait(false);
				return new PromptResult(text != null, text ?? "");
			}
		}

		class Dismiss : IDisposable
		{
			readonly Phone.Dialog _dialog;
			public Dismiss(Phone.Dialog dialog) { _dialog = dialog; }
			public void Dispose() { if (Phone.OpenDialog == _dialog) Phone.AnswerDialog(true); }
		}
	}
}
