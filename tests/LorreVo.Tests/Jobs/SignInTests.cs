using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Com.Airbnb.Lottie;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using LorreVo.Core;
using LorreVo.Droid;
using Stubs;
using Xunit;

namespace LorreVo.Tests
{
	// Issue 10: start, integrity checks, version check, sign-in, re-authentication, log out, offline start, logs.
	[Collection("Backend")]
	public class SignInTests
	{
		static bool Listed(AppSession s) => s.Device.WaitUntil(d => d.Top?.FindViewById<RecyclerView>(Resource.Id.engagements_view_listview)?.ChildCount > 0);

		static bool Shows(AppSession s, int id, string text) => s.Device.WaitUntil(d => d.Top?.FindViewById<TextView>(id)?.Text == text, 10000);

		// J1, J31, J4: first start to the login screen; a start without network shows the no-internet
		// message, a version check the service cannot answer its error, and the retry continues; signing in
		// runs the status animation and opens home; the stored credentials sign in silently on the next start,
		// even after the backend forgot the session.
		[Fact]
		public async Task StartOfflineSignInThenStartSilently()
		{
			await using var s = await AppSession.StartAsync();
			s.WaitFor("LoginView");
			Assert.Equal(new[] { "activity: SplashScreen", "activity: StartupView", "activity: LoginView" }, s.Device.Lines.Where(l => l.StartsWith("activity: ")));
			Assert.Contains("Button sign_in_button \"Sign in\" disabled", s.Device.Run("screen"));
			s.Device.Run("back");
			Assert.True(s.Device.WaitUntil(d => d.TopName == null));
			s.Device.Run("network off");
			s.Device.Run("launch");
			Assert.True(Shows(s, Resource.Id.startup_error_message, Resources.NoInternet));
			await s.Backend.StopAsync();
			s.Device.Run("network on");
			s.Device.Run("tap startup_retry_button");
			Assert.True(Shows(s, Resource.Id.startup_error_message, Resources.ErrorComparingVersions));
			await s.StartBackendAsync();
			s.Device.Run("tap startup_retry_button");
			s.SignIn("anna", "anna-pass", null);
			Assert.True(s.Device.WaitUntil(d => d.Top.FindViewById<LottieAnimationView>(Resource.Id.login_status).IsAnimating));
			s.WaitFor("EngagementsView");

			await s.StartBackendAsync();
			s.Restart();
			s.WaitFor("EngagementsView");
			Assert.DoesNotContain("activity: LoginView", s.Device.Lines);
		}

		// J4: a wrong password, no network or an unreachable service keep the login screen with their texts.
		[Fact]
		public async Task WrongPasswordOrNoNetworkStayOnLogin()
		{
			await using var s = await AppSession.StartAsync();
			s.SignIn("anna", "wrong", null);
			Assert.True(Shows(s, Resource.Id.login_error_message, Resources.LoginErrorCredentials));
			s.Device.Run("network off");
			s.Device.Run("tap sign_in_button");
			Assert.True(Shows(s, Resource.Id.login_error_message, Resources.NoInternet));
			s.Device.Run("network on");
			await s.Backend.StopAsync();
			s.Device.Run("tap sign_in_button");
			Assert.True(Shows(s, Resource.Id.login_error_message, Resources.LoginErrorGeneric));
			Assert.Equal("LoginView", s.Device.TopName);
			Assert.DoesNotContain(s.Device.Lines, l => l.StartsWith("leaves the app"));
		}

		// J2: su on the PATH, a debuggable build or another package name close the app (a normal phone runs it, above).
		[Fact]
		public async Task IntegrityChecksCloseTheApp()
		{
			var path = Phone.Environment["PATH"];
			var appDir = Phone.AppDir;
			var manifest = File.ReadAllText(Path.Combine(appDir, "AndroidManifest.xml"));
			string Folder() => Directory.CreateTempSubdirectory("lorrevo-app").FullName;
			string Install(string text)
			{
				var dir = Folder();
				File.WriteAllText(Path.Combine(dir, "AndroidManifest.xml"), text);
				Directory.CreateSymbolicLink(Path.Combine(dir, "Resources"), Path.Combine(appDir, "Resources"));
				return dir;
			}
			async Task Closes()
			{
				await using var s = await AppSession.StartAsync();
				Assert.True(s.Device.WaitUntil(d => d.Lines.Contains("activity: none (home screen)")));
				Assert.False(s.Device.WaitUntil(d => d.TopName != null, 1500), "the app came back");
			}
			try
			{
				var bin = Folder();
				File.WriteAllText(Path.Combine(bin, "su"), "");
				Phone.Environment["PATH"] = bin + ":" + path;
				await Closes();
				Phone.Environment["PATH"] = path;
				Phone.AppDir = Install(manifest.Replace("<application ", "<application android:debuggable=\"true\" "));
				await Closes();
				Phone.AppDir = Install(manifest.Replace("package=\"com.fentavio.cis.rapport\"", "package=\"com.other.app\""));
				await Closes();
			}
			finally
			{
				Phone.Environment["PATH"] = path;
				Phone.AppDir = appDir;
			}
		}

		// J3: a newer minor version offers the update on the login screen ("yes" opens the store); a newer major one alerts, then closes the app.
		[Fact]
		public async Task NewerVersionOffersUpdateOrCloses()
		{
			await using var s = await AppSession.StartAsync(new[] { "--app-version", "1.1.0" });
			s.WaitFor("LoginView");
			Assert.True(s.Device.WaitUntil(d => Phone.OpenDialog?.Title == "New update available"));
			Assert.Contains("leaves the app: Intent { act=android.intent.action.VIEW dat=https://play.google.com/store/apps/details?id=com.fentavio.cis.rapport", s.Device.Run("ok"));

			await s.StartBackendAsync("--app-version", "2.0.0");
			s.Restart();
			Assert.True(s.Device.WaitUntil(d => Phone.OpenDialog?.Message == Resources.ErrorComparingVersions));
			s.Device.Run("ok");
			Assert.True(s.Device.Ended.Wait(20000));
			Assert.Contains("app process killed", s.Device.Lines);
		}

		// J5: the login button opens the authorize page in the browser; a refused sign-in shows its error and ends the busy
		// state; the redirect of a granted one back to the app opens home.
		[Fact]
		public async Task SignInThroughOAuth()
		{
			await using var s = await AppSession.StartAsync(new[] { "--oauth-only" });
			s.WaitFor("LoginView");
			s.Device.Run("tap sign_in_button");
			s.Device.Run("open com.fentavio.cis.rapport:/oauth2redirect?error=access_denied");
			Assert.True(Shows(s, Resource.Id.login_error_message, Resources.LoginErrorGeneric));
			Assert.False(((LorreVo.Droid.Views.LoginView)s.Device.Top).ViewModel.ExchangingCredentialsForCookiesTokenInProgress);
			s.Device.Run("tap sign_in_button");
			string authorize = null;
			Assert.True(s.Device.WaitUntil(d => (authorize = d.Lines.Where(l => l.StartsWith("leaves the app:")).SelectMany(l => l.Split(' ')).LastOrDefault(w => w.StartsWith("dat=http"))) != null
				&& d.Lines.Count(l => l.StartsWith("leaves the app:")) == 2));
			using var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
			var signedIn = await browser.PostAsync(authorize[4..], new FormUrlEncodedContent(new Dictionary<string, string> { ["username"] = "anna", ["password"] = "anna-pass" }));
			s.Device.Run("open " + signedIn.Headers.Location.OriginalString);
			s.WaitFor("EngagementsView");
		}

		// J6: after the backend ended the session, a list refresh opens the login screen with the timeout text; signing in reloads the list.
		[Fact]
		public async Task EndedSessionSignsInAgain()
		{
			await using var s = await AppSession.StartAsync();
			s.SignIn("anna", "anna-pass");
			Assert.True(Listed(s));
			await s.StartBackendAsync();
			s.Device.Run("pull master_refresh_layout");
			s.WaitFor("LoginView");
			Assert.True(Shows(s, Resource.Id.login_error_message, Resources.SessionTimeoutLogoutMessage));
			s.SignIn("anna", "anna-pass");
			Assert.True(Listed(s));
		}

		// J30: log out from the side menu (not without network) leads to the login screen, and the next start does not sign in silently.
		[Fact]
		public async Task LogOut()
		{
			await using var s = await AppSession.StartAsync();
			s.SignIn("anna", "anna-pass");
			s.Device.Run("network off");
			s.Device.Run("tap btn_more");
			Assert.Contains(Resources.LogoutNoInternet, s.Device.Run("tap sidemenu_logout"));
			s.Device.Run("ok");
			s.Device.Run("network on");
			s.Device.Run("tap btn_more");
			s.Device.Run("tap sidemenu_logout");
			s.WaitFor("LoginView");
			s.Restart();
			s.WaitFor("LoginView");
		}

		// J33: the day's log grows while the app runs; crashes on the UI thread, another thread or an unobserved task reach the fatal log,
		// and the crash report (logcat), once however many screens were opened.
		[Fact]
		public async Task LogsAndCrashes()
		{
			await using var s = await AppSession.StartAsync();
			var log = Path.Combine(s.Data, "files", "logs", DateTime.UtcNow.ToString("yyyy-MM-dd") + ".log");
			var fatal = Path.Combine(s.Data, "files", "fatalLogs", DateTime.UtcNow.ToString("'fatal-'yyyy-MM-dd'.log'"));
			s.WaitFor("LoginView");
			Assert.True(s.Device.WaitUntil(d => File.Exists(log)));
			var size = new FileInfo(log).Length;
			s.SignIn("anna", "anna-pass");
			Assert.True(s.Device.WaitUntil(d => new FileInfo(log).Length > size));
			s.Device.Run("item engagements_view_listview 0");
			s.WaitFor("BoardsView");

			var logcat = new StringWriter();
			var stderr = Console.Error;
			Console.SetError(TextWriter.Synchronized(logcat));
			try
			{
				bool Logged(string text) => s.Device.WaitUntil(d => AppSession.TextOf(fatal).Contains(text));
				s.Device.Top.RunOnUiThread(() => throw new InvalidOperationException("ui crash"));
				Assert.True(Logged("ui crash"));
				new Thread(() => throw new InvalidOperationException("thread crash")).Start();
				Assert.True(Logged("thread crash"));
				Unobserved();
				Assert.True(SpinWait.SpinUntil(() => { GC.Collect(); GC.WaitForPendingFinalizers(); return AppSession.TextOf(fatal).Contains("task crash"); }, 30000));
			}
			finally
			{
				Console.SetError(stderr);
			}
			var reports = logcat.ToString().Split("E/Crash Report");
			Assert.All(new[] { "ui crash", "thread crash", "task crash" }, crash => Assert.Single(reports, r => r.Contains(crash)));
			Assert.Single(AppSession.TextOf(fatal).Split("Error: Unhandled Exception").Skip(1));
			Assert.Equal("BoardsView", s.Device.TopName);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		static void Unobserved() => ((IAsyncResult)Task.Run(() => throw new InvalidOperationException("task crash"))).AsyncWaitHandle.WaitOne();
	}
}
