using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Stubs.Device;
using Xunit;

namespace LorreVo.Tests
{
	// The program as it joins itself: stubs/Backend on the app's address and the app on stubs/Device,
	// each with a fresh data folder. Classes that use it belong to the "Backend" collection.
	public sealed class AppSession : IAsyncDisposable
	{
		public string Data { get; }
		public string BackendData => Data + "-backend";
		public WebApplication Backend { get; private set; }
		public Device Device { get; private set; }

		AppSession()
		{
			Data = Path.Combine(Path.GetTempPath(), "lorrevo-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(BackendData);
		}

		/// <summary>Starts the backend with its options, then the app with the device's options.</summary>
		public static async Task<AppSession> StartAsync(string[] backendArgs = null, params string[] deviceArgs)
		{
			var session = new AppSession();
			await session.StartBackendAsync(backendArgs ?? new string[0]);
			session.Device = Stubs.Device.Device.Start(new[] { "--data", session.Data }.Concat(deviceArgs).ToArray());
			return session;
		}

		public async Task StartBackendAsync(params string[] args)
		{
			if (Backend != null)
				await Backend.DisposeAsync();
			Backend = await global::Backend.Server.StartAsync(new[] { "--data", BackendData }.Concat(args).ToArray());
		}

		/// <summary>Starts the app again on the same data folder, as a new process.</summary>
		public void Restart(params string[] deviceArgs)
		{
			Device.Dispose();
			Device = Stubs.Device.Device.Start(new[] { "--data", Data }.Concat(deviceArgs).ToArray());
		}

		/// <summary>The file's text; empty while it is missing or the app's log writer holds it (it opens its files exclusively).</summary>
		public static string TextOf(string path)
		{
			try { return File.Exists(path) ? File.ReadAllText(path) : ""; }
			catch (IOException) { return ""; }
		}

		public void WaitFor(string activity) => Assert.True(Device.WaitUntil(d => d.TopName == activity), "waited for " + activity + ", top is " + Device.TopName + "\n" + string.Join("\n", Device.Lines.TakeLast(40)));

		/// <summary>Signs in on the login screen and waits for the screen that follows.</summary>
		public void SignIn(string user, string password, string then = "EngagementsView")
		{
			WaitFor("LoginView");
			Device.Run("type login " + user);
			Device.Run("type passwordInput " + password);
			Device.Run("tap sign_in_button");
			if (then != null)
				WaitFor(then);
			// The startup screen comes back as the login screen closes and may start its sign-in flow a
			// second time, which opens the home screen again: wait until no more screens open.
			var count = Device.Lines.Count(l => l.StartsWith("activity: "));
			for (var quiet = 0; quiet < 15; quiet++)
			{
				System.Threading.Thread.Sleep(100);
				var now = Device.Lines.Count(l => l.StartsWith("activity: "));
				if (now != count)
					(count, quiet) = (now, 0);
			}
			if (then != null)
				WaitFor(then);
		}

		public async ValueTask DisposeAsync()
		{
			Device?.Dispose();
			if (Backend != null)
				await Backend.DisposeAsync();
		}
	}
}
