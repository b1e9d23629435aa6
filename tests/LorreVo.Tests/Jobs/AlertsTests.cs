using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Android.App;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using LorreVo.Core;
using LorreVo.Droid;
using LorreVo.Droid.Views;
using Stubs;
using Xunit;

namespace LorreVo.Tests
{
	// Issue 13: alerts and the badge, push messages, push token, deep links.
	[Collection("Backend")]
	public class AlertsTests
	{
		const string Root = "https://rapport.fentavio.com";

		static bool Shows(AppSession s, int id, string text) => s.Device.WaitUntil(d => d.Top?.FindViewById<TextView>(id)?.Text == text, 10000);

		static bool Alerts(AppSession s, int count) => s.Device.WaitUntil(d => d.Top?.FindViewById<RecyclerView>(Resource.Id.list_recyclerView)?.ChildCount == count, 10000);

		static int? Listed(Activity a) => a switch
		{
			ZonesView z => z.ViewModel.ListViewModel.List?.Count,
			BoardsView b => b.ViewModel.ListViewModel.List?.Count,
			EngagementsView e => e.ViewModel.ListViewModel.List?.Count,
			_ => null
		};

		static string Token(AppSession s)
		{
			try { return (string)JsonNode.Parse(File.ReadAllText(Path.Combine(s.BackendData, "push-tokens.json")))["anna"]["Body"]; }
			catch (Exception) { return null; }
		}

		// J21: no alerts shows the empty text; pull to refresh fetches a new one; a newer one raises the
		// badge on the next screen; opening the list reads them and the badge drops to zero.
		[Fact]
		public async Task AlertsListBadgeAndPullToRefresh()
		{
			await using var s = await AppSession.StartAsync();
			var seed = JsonNode.Parse(File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(global::Backend.Server).Assembly.Location), "seed.json")));
			var alerts = seed["Alerts"].AsArray();
			foreach (var a in alerts.Where(a => (string)a["Receiver"] == "anna").ToList())
				alerts.Remove(a);
			void Write() => File.WriteAllText(Path.Combine(s.BackendData, "seed.json"), seed.ToJsonString());
			void Add(string title, int day)
			{
				alerts.Add(new JsonObject { ["Receiver"] = "anna", ["Issuer"] = "Ops", ["Title"] = title, ["Message"] = "About " + title, ["CreatedAt"] = $"2030-01-0{day}T12:00:00Z" });
				Write();
			}
			Write();
			s.WaitFor("LoginView");
			await s.StartBackendAsync();
			s.SignIn("anna", "anna-pass");
			s.Device.Run("tap btn_notifications");
			s.WaitFor("NotificationsView");
			Assert.True(Shows(s, Resource.Id.error_message, Resources.EmptyNotificationsMessage));

			Add("Outage", 2);
			s.Device.Run("pull list_refresh_layout");
			Assert.True(Alerts(s, 1));
			Assert.Contains("item 0: Outage | About Outage | Ops | 01/02/2030", s.Device.Run("screen"));

			Add("Upgrade", 3);
			s.Device.Run("back");
			s.WaitFor("EngagementsView");
			Assert.True(Shows(s, Resource.Id.txt_notifcations, "1"));
			s.Device.Run("tap btn_notifications");
			Assert.True(Alerts(s, 2));
			Assert.True(Shows(s, Resource.Id.txt_notifcations, "0"));
		}

		// J22: pushes (data-only ones too) post on the general and app-update channels; their taps open the alerts, each its own,
		// or the store; one tapped before signing in keeps the login screen; a start from a tapped push signs in and opens the
		// alerts over home, or the store.
		[Fact]
		public async Task PushMessagesOpenAlertsOrStore()
		{
			await using var s = await AppSession.StartAsync();
			s.WaitFor("LoginView");
			s.Device.Run("push app-notification-general=true");
			s.Device.Run("notification 0");
			s.SignIn("anna", "anna-pass");
			s.Device.Run("push app-notification-general=true title=Hello body=World");
			s.Device.Run("push app-update=true title=Update body=Newer");
			s.Device.Run("push app-notification-general=true");
			Assert.Equal(new[] { "1011", "1001", "1011" }, Phone.Notifications.Select(n => n.ChannelId));
			s.Device.Run("notification 0");
			s.WaitFor("NotificationsView");
			Assert.True(Alerts(s, 3));
			Assert.Contains("leaves the app: Intent { act=android.intent.action.VIEW dat=https://play.google.com/store/apps/details?id=", s.Device.Run("notification 0"));
			var opened = s.Device.Lines.Count(l => l == "activity: NotificationsView");
			s.Device.Run("notification 0");
			Assert.True(s.Device.WaitUntil(d => d.Lines.Count(l => l == "activity: NotificationsView") > opened));
			Assert.DoesNotContain(s.Device.Lines, l => l.StartsWith("crash:"));

			s.Restart("--extra", "app-notification-general=true");
			s.WaitFor("NotificationsView");
			Assert.True(Alerts(s, 3));
			s.Device.Run("back");
			s.WaitFor("EngagementsView");
			s.Restart("--extra", "app-update=true");
			Assert.Contains(s.Device.Lines, l => l.StartsWith("leaves the app") && l.Contains("play.google.com/store/apps/details?id=com.fentavio.cis.rapport"));
		}

		// J23: a token handed over before signing in reaches the backend at sign-in, a newer one at the
		// next (silent) sign-in.
		[Fact]
		public async Task PushTokenReachesBackendAtSignIn()
		{
			await using var s = await AppSession.StartAsync();
			s.WaitFor("LoginView");
			s.Device.Run("token tok-1");
			s.SignIn("anna", "anna-pass");
			Assert.True(s.Device.WaitUntil(_ => Token(s) == "tok-1", 5000));
			s.Device.Run("token tok-2");
			s.Restart();
			s.WaitFor("EngagementsView");
			Assert.True(s.Device.WaitUntil(_ => Token(s) == "tok-2", 5000));
		}

		// J24: a chart link at start opens the chart over its charts, boards and engagements; a board link
		// while running opens its charts; a link to no item of the app opens home alone.
		[Fact]
		public async Task DeepLinksOpenTheirScreenWithBackStack()
		{
			await using var s = await AppSession.StartAsync(null, "--link", Root + "/engagements/3/dashboards/30/charts/300");
			s.SignIn("anna", "anna-pass", "ZoneView");
			Assert.Equal(300, ((ZoneView)s.Device.Top).ViewModel.CurrentChart.Id);
			foreach (var (screen, count) in new[] { ("ZonesView", 2), ("BoardsView", 2), ("EngagementsView", 3) })
			{
				s.Device.Run("back");
				s.WaitFor(screen);
				Assert.True(s.Device.WaitUntil(d => Listed(d.Top) == count));
			}

			s.Device.Run("open " + Root + "/engagements/1/dashboards/11");
			Assert.True(s.Device.WaitUntil(d => (d.Top as ZonesView)?.ViewModel.Url == Root + "/engagements/1/dashboards/11" && Listed(d.Top) == 1));
			s.Device.Run("open " + Root + "/help");
			s.WaitFor("EngagementsView");
			s.Device.Run("back");
			Assert.True(s.Device.WaitUntil(d => d.TopName == null));
		}

		// J24: a link to an engagement the user may not see shows the access alert, then home; so does
		// a link to a board of a seen engagement, arriving while the app runs.
		[Fact]
		public async Task DeepLinkWithoutAccessAlertsThenOpensHome()
		{
			await using var s = await AppSession.StartAsync(null, "--link", Root + "/engagements/2");
			s.SignIn("bob", "bob-pass", null);
			Assert.True(s.Device.WaitUntil(_ => Phone.OpenDialog?.Message == Resources.NoAccessEngagement));
			s.Device.Run("ok");
			s.WaitFor("BoardsView");
			var homes = s.Device.Lines.Count(l => l == "activity: BoardsView");
			s.Device.Run("open " + Root + "/dashboards/12");
			Assert.True(s.Device.WaitUntil(_ => Phone.OpenDialog?.Message == Resources.NoAccessBoard));
			s.Device.Run("ok");
			Assert.True(s.Device.WaitUntil(d => d.Lines.Count(l => l == "activity: BoardsView") > homes + 1));
		}
	}
}
