using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Android.Widget;
using LorreVo.Core;
using LorreVo.Droid;
using SQLite;
using Xunit;

namespace LorreVo.Tests
{
	// Issue 14: report a bug, contact, send logs, settings, about.
	[Collection("Backend")]
	public class SupportTests
	{
		static bool Shows(AppSession s, int id, string text) => s.Device.WaitUntil(d => d.Top?.FindViewById<TextView>(id)?.Text == text, 10000);

		// The form's checks: empty, too long, a '<' and no network each show their text and send nothing;
		// then a message is sent, the success text shows and the field clears. Returns what the backend kept.
		static string SendChecks(AppSession s, string form, string file)
		{
			int Id(string name) => (int)typeof(Resource.Id).GetField(form + name).GetValue(null);
			void Send(string text, string shown, int id)
			{
				if (text != null)
					s.Device.Run($"type {form}input {text}");
				s.Device.Run($"tap {form}send");
				Assert.True(Shows(s, id, shown), shown);
			}
			Send(null, Resources.MessageCannotBeEmpty, Id("result"));
			Send(new string('a', 1001), Resources.MessageIsTooLong, Id("result"));
			Send("a <b>", Resources.MessageContainsInappropriateChars, Id("result"));
			s.Device.Run("network off");
			Send("Charts look wrong", Resources.NoInternet, Id("no_internet"));
			Assert.False(File.Exists(Path.Combine(s.BackendData, file)));
			s.Device.Run("network on");
			Send(null, Resources.SendReportSuccess, Id("result"));
			Assert.True(s.Device.WaitUntil(d => d.Top.FindViewById<EditText>(Id("input")).Text == ""));
			Assert.True(s.Device.WaitUntil(d => File.Exists(Path.Combine(s.BackendData, file))));
			var kept = File.ReadAllText(Path.Combine(s.BackendData, file));
			Assert.Contains("\"Message\": \"Charts look wrong\"", kept);
			Assert.Contains("\"ApplicationVersion\": \"1.0.0\"", kept);
			return kept;
		}

		// J25: the toolbar's bug button opens the report titled after the screen it came from; its link is sent.
		[Fact]
		public async Task ReportBugFromToolbar()
		{
			await using var s = await AppSession.StartAsync();
			s.SignIn("anna", "anna-pass");
			s.Device.Run("tap btn_report_bug");
			s.WaitFor("ReportBugView");
			Assert.True(Shows(s, Resource.Id.toolbar_title, Resources.ReportBugHeader));
			Assert.True(Shows(s, Resource.Id.report_page_title, string.Format(Resources.FeedbackSubtitle, Resources.EngagementsViewTitle)));
			Assert.Contains("\"PageUrl\": \"https://rapport.fentavio.com/\"", SendChecks(s, "report_", "bug-reports.json"));
		}

		// J29, J26: the side menu shows the manifest's version and the copyright; about shows its text;
		// contact sends a message.
		[Fact]
		public async Task SideMenuAboutAndContact()
		{
			await using var s = await AppSession.StartAsync();
			s.SignIn("anna", "anna-pass");
			s.Device.Run("tap btn_more");
			var menu = s.Device.Run("screen");
			Assert.Contains($"TextView version \"{Resources.Version} 1.0.0\"\n", menu.Replace("\r", ""));
			Assert.Contains($"TextView copyright \"{Resources.Copyright}\"", menu);
			s.Device.Run("tap sidemenu_about");
			s.WaitFor("AboutView");
			Assert.True(Shows(s, Resource.Id.about_text, Resources.AboutUsText));
			s.Device.Run("tap btn_more");
			s.Device.Run("tap sidemenu_contact");
			s.WaitFor("ContactView");
			Assert.True(Shows(s, Resource.Id.toolbar_title, Resources.ContactHeader));
			SendChecks(s, "contact_", "contact-messages.json");
		}

		// J27, J28: logs are mailed from the startup, login and settings screens with a fresh zip;
		// delete cache empties the stored structure, chart marks and web view cache, keeps the session cookie and says so.
		[Fact]
		public async Task SendLogsAndDeleteCache()
		{
			await using var s = await AppSession.StartAsync();
			const string To = "EMAIL=[logs@rapport.fentavio.com]";
			void SendLogs(string screen, int count)
			{
				s.WaitFor(screen);
				s.Device.Run("tap send_logs_button");
				Assert.True(s.Device.WaitUntil(d => d.Lines.Count(l => l.Contains(To)) == count), screen);
			}
			SendLogs("LoginView", 1);
			s.Device.Run("back");
			s.Device.Run("network off");
			s.Device.Run("launch");
			Assert.True(Shows(s, Resource.Id.startup_error_message, Resources.NoInternet));
			SendLogs("StartupView", 2);
			s.Device.Run("network on");
			s.Device.Run("tap startup_retry_button");
			s.SignIn("anna", "anna-pass");
			s.Device.Run("tap btn_more");
			s.Device.Run("tap sidemenu_settings");
			SendLogs("SettingsView", 3);
			var mails = s.Device.Lines.Where(l => l.Contains(To)).ToList();
			Assert.All(mails, m => Assert.Matches(@"STREAM=content://com\.fentavio\.cis\.rapport\.fileprovider/files/logs/log-\d+\.zip", m));
			Assert.Contains("SUBJECT=Log from anna", mails[2]);
			var zip = Directory.GetFiles(Path.Combine(s.Data, "files", "logs"), "*.zip").Single();
			using (var archive = ZipFile.OpenRead(zip))
				Assert.Contains(archive.Entries, e => e.Name.EndsWith(".log"));

			var db = Path.Combine(s.Data, "cache", "cache.enc.sqlite");
			int Rows(string table) { using var c = new SQLiteConnection(db); return c.ExecuteScalar<int>("select count(*) from " + table); }
			// A chart cached earlier: its mark and the web view's copy of it.
			using (var c = new SQLiteConnection(db))
				c.Execute("insert into ChartWebCache (Id, CacheDate, WasCached) values (100, 0, 1)");
			var webCache = Directory.CreateDirectory(Path.Combine(s.Data, "cache", "WebView")).FullName;
			File.WriteAllText(Path.Combine(webCache, "chart-100"), "<html/>");
			var cookies = Path.Combine(s.Data, "app_webview", "Cookies");
			var cookie = File.ReadAllText(cookies);
			Assert.Contains("session", cookie);
			Assert.True(Rows("EngagementView") > 0);
			s.Device.Run("tap delete_cache_button");
			Assert.True(s.Device.WaitUntil(d => d.Lines.Any(l => l.StartsWith("dialog:") && l.Contains(Resources.CacheDeleted))));
			s.Device.Run("ok");
			Assert.All(new[] { "EngagementView", "DashboardView", "DbChartInfo", "SummaryView", "ChartWebCache" }, t => Assert.Equal(0, Rows(t)));
			Assert.False(Directory.Exists(webCache));
			Assert.True(s.Device.WaitUntil(d => AppSession.TextOf(cookies) == cookie));
		}
	}
}
