using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Android.Widget;
using Xunit;

namespace LorreVo.Tests
{
	// Issue 12: the chart screen (J14-J18, J32), the slideshow (J19) and the offline cache (J20).
	[Collection("Backend")]
	public class ChartTests
	{
		const string Root = "http://127.0.0.1:5080";
		const int Yes = LorreVo.Droid.Resource.Id.rate_yes_button, No = LorreVo.Droid.Resource.Id.rate_no_button;

		/// <summary>Polls the screen until it shows the text.</summary>
		static string Until(AppSession s, string text)
		{
			for (var end = DateTime.UtcNow.AddSeconds(20); ; Thread.Sleep(100))
			{
				var screen = s.Device.Run("screen");
				if (screen.Contains(text))
					return screen;
				Assert.True(DateTime.UtcNow < end, "waited for " + text + " on\n" + screen);
			}
		}

		static void Printed(AppSession s, string text) => Assert.True(s.Device.WaitUntil(d => d.Lines.Any(l => l.Contains(text))), "waited for " + text);

		static int Count(AppSession s, string text) => s.Device.Lines.Count(l => l.Contains(text));

		/// <summary>Starts the app (with a seed changed by the test, if any), signs anna in and opens board N of Retail Banking.</summary>
		static async Task<AppSession> Board(int board, Action<JsonArray> charts = null, params string[] deviceArgs)
		{
			var s = await AppSession.StartAsync(null, deviceArgs);
			if (charts != null)
			{
				var seed = JsonNode.Parse(File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(Backend.Server).Assembly.Location), "seed.json")));
				charts(seed["Charts"].AsArray());
				File.WriteAllText(Path.Combine(s.BackendData, "seed.json"), seed.ToJsonString());
				await s.StartBackendAsync();
			}
			s.SignIn("anna", "anna-pass");
			Until(s, "item 0: RB");
			s.Device.Run("item engagements_view_listview 0");
			Until(s, "item 2: RO");
			s.Device.Run("item boards_view_listview " + board);
			return s;
		}

		/// <summary>Opens chart N of the Risk Overview list and waits for its page.</summary>
		static string Chart(AppSession s, int n, string page)
		{
			Until(s, "item 1: Fraud Alerts");
			s.Device.Run("item list_recyclerView " + n);
			s.WaitFor("ZoneView");
			return Until(s, page);
		}

		static JsonNode Seeded(JsonArray charts, int id) => charts.First(c => (int)c["Id"] == id);

		static int Color(AppSession s, int id) => s.Device.Top.FindViewById<Button>(id).TextColor;

		static string Title(AppSession s) => Regex.Match(s.Device.Run("screen"), "slideshow_title \"[^\"]*\"").Value;

		// J14, J18: the page loads with the session (its web contents not open to a debugger in a release build); previous/next, web
		// history first on back, share, and the error texts with refresh.
		[Fact]
		public async Task ChartStepsSharesAndShowsErrors()
		{
			await using var s = await Board(2);
			Assert.Contains("navigation_bar_slideshow gone", Until(s, "item 1: Fraud Alerts"));
			Assert.Contains("prev_chart_button gone", Chart(s, 0, $"url={Root}/charts/120 page=\"Credit Exposure"));
			Assert.False(Stubs.Phone.WebContentsDebugging);
			s.Device.Run("tap next_chart_button");
			Assert.Contains("prev_chart_button\n", Until(s, "page=\"Fraud Alerts"));
			s.Device.Run("tap prev_chart_button");
			Until(s, "page=\"Credit Exposure");
			Assert.Contains("extra.TEXT=https://rapport.fentavio.com/engagements/1/dashboards/12/charts/120", s.Device.Run("tap zoneview_share_url"));

			s.Device.Run($"link webview_ssrs_viewer {Root}/charts/121");
			Until(s, "page=\"Fraud Alerts");
			s.Device.Run("back");
			Assert.Equal("ZoneView", s.Device.TopName);
			Until(s, "page=\"Credit Exposure");
			s.Device.Run("back");
			s.WaitFor("ZonesView");

			s.Device.Run("network off");
			Chart(s, 0, "error_view_message \"No internet connection.\"");
			s.Device.Run("network on");
			s.Device.Run("tap refresh_button");
			Assert.Contains("refresh_view gone", Until(s, "page=\"Credit Exposure"));
			s.Device.Run("tap next_chart_button");
			Until(s, "page=\"Fraud Alerts");
			await s.Backend.StopAsync();
			s.Device.Run("tap prev_chart_button");
			Until(s, "error_view_message \"Could not load the page.\"");
		}

		// J15: yes/no are sent and acknowledged, the selected button is coloured, the rating comes back; offline gives the alert.
		[Fact]
		public async Task RatingIsSentShownAndKept()
		{
			await using var s = await Board(2);
			Chart(s, 0, "page=\"Credit Exposure");
			Assert.Equal(Color(s, Yes), Color(s, No));
			s.Device.Run("tap rate_no_button");
			Assert.True(s.Device.WaitUntil(d => Count(s, "Thank you for your feedback.") == 1));
			s.Device.Run("ok");
			Assert.Contains("\"120\": false", File.ReadAllText(Path.Combine(s.BackendData, "ratings.json")));
			s.Device.Run("tap rate_yes_button");
			Assert.True(s.Device.WaitUntil(d => Count(s, "Thank you for your feedback.") == 2));
			s.Device.Run("ok");
			Assert.Contains("\"120\": true", File.ReadAllText(Path.Combine(s.BackendData, "ratings.json")));
			var selected = Color(s, Yes);
			Assert.NotEqual(selected, Color(s, No));

			s.Device.Run("back");
			Chart(s, 0, "page=\"Credit Exposure");
			Assert.True(s.Device.WaitUntil(d => Color(s, Yes) == selected));
			s.Device.Run("network off");
			s.Device.Run("tap rate_no_button");
			Printed(s, "No internet connection.");
		}

		// J16: a link to the Power BI sign-in opens its web view on the sign-in's stand-in; signing in there closes it and reloads the
		// chart; an address that refuses shows the Power BI error, then closes.
		[Fact]
		public async Task PowerBiSignInClosesAndReloadsTheChart()
		{
			await using var s = await Board(2);
			Chart(s, 0, "page=\"Credit Exposure");
			s.Device.Run($"link webview_ssrs_viewer {Root}/charts/121");
			Until(s, "page=\"Fraud Alerts");
			s.Device.Run("link webview_ssrs_viewer https://powerbi.microsoft.com/landing/signin?ru=report");
			s.WaitFor("PowerBiLoginWebView");
			Until(s, "url=https://powerbi.microsoft.com/landing/signin?ru=report page=\"Power BI sign-in");
			Assert.False(Stubs.Phone.WebContentsDebugging);
			s.Device.Run("link webView_login https://login.microsoftonline.com/kmsi");
			s.WaitFor("ZoneView");
			Until(s, $"url={Root}/charts/120 page=\"Credit Exposure");

			s.Device.Run("link webview_ssrs_viewer https://powerbi.microsoft.com/landing/signin");
			s.WaitFor("PowerBiLoginWebView");
			Until(s, "page=\"Power BI sign-in");
			s.Device.Run("link webView_login https://powerbi.microsoft.com/landing/signin/denied");
			Assert.True(s.Device.WaitUntil(d => Stubs.Phone.OpenDialog?.Message == LorreVo.Core.Resources.PowerBiLoginGenericError));
			Assert.Equal("PowerBiLoginWebView", s.Device.TopName);
			s.Device.Run("ok");
			s.WaitFor("ZoneView");
			Thread.Sleep(2500);
			Assert.Equal(0, Count(s, "crash:"));
		}

		// J17: the page's PDF link opens nothing and leaves the page usable; a CSV link downloads with the session into the cache and
		// shares it; a PDF chart shows the PDF text and opens the viewer, one at a ".pdf/contents" address as its own file.
		[Fact]
		public async Task DownloadsShareCsvAndOpenPdf()
		{
			await using var s = await Board(2, c =>
			{
				Seeded(c, 121)["Page"] = "/charts/121/chart-121.pdf";
				c.Add(new JsonObject { ["Id"] = 122, ["DashboardId"] = 12, ["DisplayName"] = "Fraud Report", ["Order"] = 3, ["IconName"] = "table", ["Page"] = "/charts/122/chart-122.pdf/contents" });
			});
			Chart(s, 0, "page=\"Credit Exposure");
			var web = s.Device.Top.FindViewById<Android.Webkit.WebView>(LorreVo.Droid.Resource.Id.webview_ssrs_viewer);
			s.Device.Run($"link webview_ssrs_viewer {Root}/charts/120/chart-120.pdf");
			Assert.True(s.Device.WaitUntil(d => !web.IsLoading));
			Assert.Contains("webview_download_manager gone", Until(s, $"url={Root}/charts/120 page=\"Credit Exposure"));
			Assert.True(web.Enabled);
			s.Device.Run($"link webview_ssrs_viewer {Root}/charts/120/chart-120.csv");
			Printed(s, "act=android.intent.action.SEND typ=text/csv");
			Assert.StartsWith("Label,Value\n\"Mortgages\",62", File.ReadAllText(Path.Combine(s.Data, "cache", "csv_files", "chart-120.csv")));
			s.Device.Run("back");
			Chart(s, 1, "error_view_message \"The PDF opens in another app.\"");
			Printed(s, "act=android.intent.action.VIEW dat=content://com.fentavio.cis.rapport.fileprovider/cache/pdf_files/chart-121.pdf typ=application/pdf");
			Assert.StartsWith("%PDF", File.ReadAllText(Path.Combine(s.Data, "cache", "pdf_files", "chart-121.pdf")));
			s.Device.Run("back");
			Chart(s, 2, "error_view_message \"The PDF opens in another app.\"");
			Printed(s, "dat=content://com.fentavio.cis.rapport.fileprovider/cache/pdf_files/chart-122.pdf typ=application/pdf");
		}

		// J19: on a tablet the slideshow runs the list, steps, pauses, takes a new interval and stops in the background.
		[Fact]
		public async Task SlideshowOnTablet()
		{
			await using var s = await Board(0, null, "--tablet");
			s.WaitFor("BoardSummaryView");
			s.Device.Run("tap board_view_button");
			Until(s, "item 2: Queue Times");
			s.Device.Run("tap navigation_bar_slideshow");
			s.WaitFor("SlideshowView");
			Until(s, "slideshow_title \"Deposits by Branch\"");
			s.Device.Run("tap slideshow_next");
			Until(s, $"url={Root}/charts/101 page=\"New Accounts");
			s.Device.Run("tap slideshow_previous");
			s.Device.Run("tap slideshow_previous");
			Until(s, "slideshow_title \"Queue Times\"");
			foreach (var (answer, message) in new[] { ("abc", "Enter a number of seconds."), ("0", "greater than zero"), ("61", "not be greater than 60 seconds") })
			{
				Assert.Contains("Seconds per slide", s.Device.Run("tap slideshow_interval"));
				Assert.Contains(message, s.Device.Run("answer " + answer));
				s.Device.Run("ok");
			}
			s.Device.Run("tap slideshow_interval");
			s.Device.Run("answer 1");
			Until(s, "slideshow_title \"Deposits by Branch\"");
			s.Device.Run("tap slideshow_pause");
			var paused = Title(s);
			Thread.Sleep(1500);
			Assert.Equal(paused, Title(s));
			s.Device.Run("tap slideshow_pause");
			Assert.True(SpinWait.SpinUntil(() => Title(s) != paused, 10000));
			s.Device.Run("home");
			var away = Title(s);
			Thread.Sleep(1500);
			Assert.Equal(away, Title(s));
			s.Device.Run("launch");
			Assert.Contains("screen: SlideshowView\n", s.Device.Run("screen"));
		}

		static bool Marked(AppSession s, int id)
		{
			using var db = new SQLite.SQLiteConnection(Path.Combine(s.Data, "cache", "cache.enc.sqlite"), SQLite.SQLiteOpenFlags.ReadOnly);
			return db.ExecuteScalar<int>("select count(*) from ChartWebCache where Id = ? and WasCached", id) > 0;
		}

		// J20: the list caches its charts (a failing page is not marked), a forced refresh clears the marks, leaving clears the live ones, and a cached chart opens with the backend stopped.
		[Fact]
		public async Task ChartsListCachesChartsForOffline()
		{
			await using var s = await Board(2, c =>
			{
				Seeded(c, 120)["RefreshFrequencyInMinutes"] = 60;
				c.Add(new JsonObject { ["Id"] = 122, ["DashboardId"] = 12, ["DisplayName"] = "Broken", ["Order"] = 3, ["Page"] = "/nowhere" });
			});
			Until(s, "item 2: Broken");
			Assert.True(s.Device.WaitUntil(_ => Marked(s, 120) && Marked(s, 121)));
			Assert.False(Marked(s, 122));
			s.Device.Run("pull list_refresh_layout");
			Assert.True(s.Device.WaitUntil(_ => !Marked(s, 120)));
			s.Device.Run("back");
			s.WaitFor("BoardsView");
			Assert.True(s.Device.WaitUntil(_ => !Marked(s, 121)));

			s.Device.Run("item boards_view_listview 2");
			Until(s, "item 2: Broken");
			Assert.True(s.Device.WaitUntil(_ => Marked(s, 121)));
			await s.Backend.StopAsync();
			Chart(s, 1, "page=\"Fraud Alerts");
		}

		// J32: the first chart and the first board summary show their tooltips once.
		[Fact]
		public async Task TooltipsShowOnce()
		{
			await using var s = await Board(0);
			s.WaitFor("BoardSummaryView");
			Printed(s, "tooltip: See the dashboard's charts");
			s.Device.Run("tap board_view_button");
			Until(s, "item 2: Queue Times");
			s.Device.Run("item list_recyclerView 0");
			s.WaitFor("ZoneView");
			foreach (var tip in new[] { "Share this chart", "Previous chart", "Next chart", "Rate this chart" })
				Printed(s, "tooltip: " + tip);
			s.Device.Run("back");
			s.Device.Run("item list_recyclerView 1");
			s.WaitFor("ZoneView");
			s.Device.Run("back");
			s.Device.Run("back");
			s.Device.Run("back");
			s.Device.Run("item boards_view_listview 0");
			s.WaitFor("BoardSummaryView");
			Until(s, "board_view_button");
			Assert.Equal(5, Count(s, "tooltip:"));
		}
	}
}
