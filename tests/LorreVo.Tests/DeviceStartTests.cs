using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Stubs.Device;
using Xunit;

namespace LorreVo.Tests
{
	// The app started on the device against the backend stand-in, with nothing stored yet.
	[Collection("Backend")]
	public class DeviceStartTests
	{
		// Splash, startup, then the login screen with its fields and sign-in button.
		[Fact]
		public async Task FirstStartShowsLogin()
		{
			var data = Path.Combine(Path.GetTempPath(), "lorrevo-device-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(data + "-backend");
			await using var backend = await Backend.Server.StartAsync("--data", data + "-backend");
			using var device = Device.Start("--data", data);

			Assert.True(device.WaitUntil(d => d.TopName == "LoginView"));
			var screen = device.Run("screen");
			Assert.Contains("EditTextWithAction login hint \"Username\"", screen);
			Assert.Contains("EditTextWithAction passwordInput hint \"Password\"", screen);
			Assert.Contains("Button sign_in_button \"Sign in\" disabled", screen);
			Assert.Equal(new[] { "activity: SplashScreen", "activity: StartupView", "activity: LoginView" }, device.Lines.Where(l => l.StartsWith("activity: ")));

			// Backing out closes the app; the launcher starts it again as a new process.
			device.Run("back");
			Assert.True(device.WaitUntil(d => d.TopName == null));
			device.Run("launch");
			Assert.True(device.WaitUntil(d => d.TopName == "LoginView"));
		}
	}
}
