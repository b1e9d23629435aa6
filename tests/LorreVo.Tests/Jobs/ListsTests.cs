using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Android.Views;
using Android.Widget;
using MvvmCross.DroidX.RecyclerView;
using LorreVo.Core;
using LorreVo.Droid;
using Xunit;

namespace LorreVo.Tests
{
	// Issue 11: home (J7), engagements (J8), boards (J9), board summary (J10), charts list (J11), search (J12), tag filter (J13) and the list errors.
	[Collection("Backend")]
	public class ListsTests
	{
		/// <summary>Polls the screen until it shows every text.</summary>
		static string Until(AppSession s, params string[] texts)
		{
			for (var end = DateTime.UtcNow.AddSeconds(20); ; Thread.Sleep(100))
			{
				var screen = s.Device.Run("screen");
				if (texts.All(screen.Contains))
					return screen;
				Assert.True(DateTime.UtcNow < end, "waited for " + string.Join(", ", texts) + " on\n" + screen);
			}
		}

		static async Task<AppSession> SignedIn(string user, string then)
		{
			var s = await AppSession.StartAsync();
			s.SignIn(user, user + "-pass", then);
			return s;
		}

		static void Open(AppSession s, string list, int n, string then)
		{
			s.Device.Run($"item {list} {n}");
			s.WaitFor(then);
		}

		static T[] Views<T>(AppSession s, int list) where T : View => s.Device.Top.FindViewById<MvxRecyclerView>(list) is var r
			? Enumerable.Range(0, r.ChildCount).SelectMany(i => Tree(r.GetChildAt(i))).OfType<T>().ToArray() : null;

		static View[] Tree(View v) => new[] { v }.Concat(v is ViewGroup g ? Enumerable.Range(0, g.ChildCount).SelectMany(i => Tree(g.GetChildAt(i))) : new View[0]).ToArray();

		static void Seed(AppSession s, Action<JsonNode> change)
		{
			var file = Path.Combine(s.BackendData, "seed.json");
			var seed = JsonNode.Parse(File.Exists(file) ? File.ReadAllText(file) : File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(Backend.Server).Assembly.Location), "seed.json")));
			change(seed);
			File.WriteAllText(file, seed.ToJsonString());
			File.SetLastWriteTimeUtc(file, DateTime.UtcNow);
		}

		// J7: several engagements → engagements, and home from deeper screens returns there as the root; one engagement → its boards
		// (one engagement with one board → its charts: carl in ChartsListTagsSearchAndOpen); the next start follows the service's summary.
		[Fact]
		public async Task HomeIsChosenFromTheSummary()
		{
			await using (var s = await SignedIn("anna", "EngagementsView"))
			{
				Until(s, "item 2: EN | Energy | 2");
				Open(s, "engagements_view_listview", 0, "BoardsView");
				s.Device.Run("tap btn_home");
				s.WaitFor("EngagementsView");
				Assert.Contains("btn_go_back gone", Until(s, "item 0: RB"));
				s.Device.Run("back");
				Assert.True(s.Device.WaitUntil(d => d.TopName == null));
			}
			await using (var s = await SignedIn("bob", "BoardsView"))
				Assert.DoesNotContain("item 2:", Until(s, "toolbar_title \"Retail Banking\"", "item 1: CS | Customer Satisfaction | 1"));
			await using (var s = await SignedIn("carl", "ZonesView"))
			{
				Seed(s, seed => seed["Dashboards"].AsArray().Add(new JsonObject { ["Id"] = 21, ["EngagementId"] = 2, ["DisplayName"] = "Underwriting", ["Order"] = 2 }));
				await s.StartBackendAsync();
				s.Restart();
				s.WaitFor("BoardsView");
				Until(s, "toolbar_title \"Insurance\"", "item 1: UN | Underwriting | 0");
			}
		}

		// J8, J12: names, initials and counts; the shape hides on the first turn to landscape; the grid/list toggle; search and
		// clearing it; a single-board engagement opens its charts.
		[Fact]
		public async Task EngagementsListSearchAndOpen()
		{
			await using var s = await SignedIn("anna", "EngagementsView");
			Until(s, "item 0: RB | Retail Banking | 3", "item 1: IN | Insurance | 1", "item 2: EN | Energy | 2", "shape2\n");
			var top = s.Device.Top;
			foreach (var turn in new[] { Android.Content.Res.Orientation.Landscape, Android.Content.Res.Orientation.Portrait })
			{
				Android.App.Application.SynchronizationContext.Send(_ => top.PerformConfigurationChanged(new Android.Content.Res.Configuration { Orientation = turn }), null);
				Until(s, turn == Android.Content.Res.Orientation.Landscape ? "shape2 gone" : "shape2\n");
			}
			int Template() => s.Device.Top.FindViewById<MvxRecyclerView>(Resource.Id.engagements_view_listview).ItemTemplateId;
			var first = Template();
			s.Device.Run("tap btn_home");
			Assert.Equal(first == Resource.Layout.cells_engagement_square ? Resource.Layout.cells_engagement_list : Resource.Layout.cells_engagement_square, Template());
			s.Device.Run("tap btn_home");
			Assert.Equal(first, Template());
			s.Device.Run("tap btn_search");
			s.Device.Run("type search_query_input an");
			Assert.DoesNotContain("item 2:", Until(s, "item 0: RB", "item 1: IN"));
			s.Device.Run("type search_query_input ENER");
			Assert.DoesNotContain("item 1:", Until(s, "item 0: EN | Energy"));
			s.Device.Run("tap close_search_bar");
			Until(s, "item 2: EN", "search_bar gone");
			Open(s, "engagements_view_listview", 1, "ZonesView");
			Until(s, "toolbar_title \"Claims\"", "item 1: Settlement Time");
		}

		// J9, J10: chart counts; a one-chart board opens the chart, a board without summary its charts, one with summary the summary page
		// (with the session), whose back steps through its pages before the board button opens the charts.
		[Fact]
		public async Task BoardsOpenChartsOrSummary()
		{
			await using var s = await SignedIn("anna", "EngagementsView");
			Open(s, "engagements_view_listview", 0, "BoardsView");
			Until(s, "item 0: BP | Branch Performance | 3", "item 1: CS | Customer Satisfaction | 1", "item 2: RO | Risk Overview | 2");
			Open(s, "boards_view_listview", 1, "ZoneView");
			Assert.Contains("prev_chart_button gone", Until(s, "next_chart_button gone", "page=\"Net Promoter Score"));
			s.Device.Run("back");
			Open(s, "boards_view_listview", 2, "ZonesView");
			Until(s, "item 1: Fraud Alerts");
			s.Device.Run("back");
			Open(s, "boards_view_listview", 0, "BoardSummaryView");
			Until(s, "url=http://127.0.0.1:5080/dashboards/10/summary page=\"Branch Performance");
			s.Device.Run("link main_webview http://127.0.0.1:5080/charts/100");
			Until(s, "page=\"Deposits by Branch");
			s.Device.Run("back");
			Assert.Equal("BoardSummaryView", s.Device.TopName);
			Until(s, "url=http://127.0.0.1:5080/dashboards/10/summary");
			s.Device.Run("tap board_view_button");
			s.WaitFor("ZonesView");
			Until(s, "toolbar_title \"Branch Performance\"", "item 2: Queue Times");
		}

		// J11, J12, J13: after a silent start, icons, names and tag colours, and no toolbar search or share; tags narrow the list (any
		// selected tag) and clear again; search narrows and restores; a tapped chart is counted and opens with the visible list for next/previous.
		[Fact]
		public async Task ChartsListTagsSearchAndOpen()
		{
			await using var s = await SignedIn("carl", "ZonesView");
			s.Restart();
			s.WaitFor("ZonesView");
			Until(s, "item 0: Claims per Month", "item 1: Settlement Time", "item 0: Claims\n", "item 1: SLA", "btn_search gone", "btn_share gone");
			Assert.True(s.Device.WaitUntil(d => Views<FFImageLoading.Cross.MvxCachedImageView>(s, Resource.Id.list_recyclerView).Select(i => i.Drawable?.Name).SequenceEqual(new[] { "line-chart", "gauge" })));
			var tags = Views<ImageView>(s, Resource.Id.tags_recyclerView);
			var accents = Views<ImageView>(s, Resource.Id.list_recyclerView).Where(v => !(v is FFImageLoading.Cross.MvxCachedImageView)).ToArray();
			Assert.Equal(new[] { ViewStates.Visible, ViewStates.Gone, ViewStates.Visible, ViewStates.Visible }, accents.Select(a => a.Visibility));
			Assert.Equal(accents[0].ColorFilter, accents[2].ColorFilter);
			Assert.NotEqual(accents[2].ColorFilter, accents[3].ColorFilter);
			s.Device.Run("item tags_recyclerView 1");
			Assert.DoesNotContain("item 1: Settlement", Until(s, "item 0: Settlement Time"));
			Assert.Equal(accents[3].ColorFilter, tags[1].ColorFilter);
			s.Device.Run("item tags_recyclerView 1");
			Until(s, "item 1: Settlement Time");
			Assert.NotEqual(accents[3].ColorFilter, tags[1].ColorFilter);
			s.Device.Run("tap navigation_bar_search");
			s.Device.Run("type search_query_input month");
			Assert.DoesNotContain("item 1: Settlement", Until(s, "item 0: Claims per Month"));
			s.Device.Run("tap close_search_bar");
			Until(s, "item 1: Settlement Time");
			s.Device.Run("item tags_recyclerView 1");
			Until(s, "item 0: Settlement Time");
			Open(s, "list_recyclerView", 0, "ZoneView");
			Assert.Contains("next_chart_button gone", Until(s, "prev_chart_button gone", "page=\"Settlement Time", "btn_search gone", "btn_share gone"));
			s.Device.Run("back");
			s.Device.Run("item tags_recyclerView 1");
			Until(s, "item 1: Settlement Time");
			Open(s, "list_recyclerView", 0, "ZoneView");
			Assert.Contains("prev_chart_button gone", Until(s, "next_chart_button\n", "page=\"Claims per Month"));
			using var db = new SQLite.SQLiteConnection(Path.Combine(s.Data, "cache", "cache.enc.sqlite"));
			Assert.Equal(new[] { 1, 1 }, new[] { 200, 201 }.Select(id => db.ExecuteScalar<int>("SELECT Clicks FROM ChartClicks WHERE Id = ?", id)));
		}

		// A user without access gets the access-denied text; without network the no-internet text, whose refresh reloads once the network is back;
		// pull to refresh shows what changed on the server, down to no engagements and the empty-list text (J8); a pull that fails
		// ends its spinner, so the next one loads.
		[Fact]
		public async Task ListErrorsAndRefresh()
		{
			await using var s = await AppSession.StartAsync();
			Seed(s, seed => { });
			await s.StartBackendAsync();
			s.SignIn("anna", "anna-pass");
			Until(s, "item 2: EN | Energy");
			Seed(s, seed => seed["Engagements"][2]["Users"] = new JsonArray("carl"));
			Open(s, "engagements_view_listview", 2, "BoardsView");
			Until(s, "error_message \"" + Resources.AccessDenied + "\"");
			s.Device.Run("back");
			s.Device.Run("network off");
			Open(s, "engagements_view_listview", 0, "BoardsView");
			Until(s, "error_message \"" + Resources.NoInternet + "\"", "refresh_button \"Refresh\"\n");
			s.Device.Run("network on");
			s.Device.Run("tap refresh_button");
			Assert.Contains("error_view gone", Until(s, "item 2: RO | Risk Overview | 2"));
			Seed(s, seed => seed["Dashboards"][2]["DisplayName"] = "Risk Radar");
			s.Device.Run("pull master_refresh_layout");
			Until(s, "item 2: RR | Risk Radar | 2");
			s.Device.Run("back");
			Seed(s, seed => { foreach (var e in seed["Engagements"].AsArray()) e["Users"] = new JsonArray(); });
			s.Device.Run("pull master_refresh_layout");
			Assert.DoesNotContain("item 0:", Until(s, "error_message \"" + Resources.EmptyEngagementList + "\""));
			s.Device.Run("network off");
			s.Device.Run("pull master_refresh_layout");
			Until(s, "error_message \"" + Resources.NoInternet + "\"");
			s.Device.Run("network on");
			Seed(s, seed => seed["Engagements"][0]["Users"] = new JsonArray("anna"));
			s.Device.Run("pull master_refresh_layout");
			Until(s, "item 0: RB | Retail Banking");
		}
	}
}
