/*
 * Runs a real DbCacheDataSource over a real encrypted SQLite database, with the class acting as
 * the backend (through SendAsync) and as the connectivity, device, path, log and web-view cache
 * services. The constructor builds the chain: WebRequestService sending to this handler,
 * ApiDataSource over it, and the cache over both the database and the API. Tests fill _answers by
 * path, cut the network with _offline and IsInternetConnectionAvailable, and read _requests to see
 * which calls reached the server and with what body. _webCacheWipes counts web-view cache clears.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using LoggingServices;
using LoggingServices.Services;
using LorreVo.Auth;
using LorreVo.Core.Contracts.Services;
using LorreVo.Core.Exceptions;
using LorreVo.Core.Services;
using LorreVo.Core.Services.DataSource;
using MvvmCross;
using Xamarin.Auth;
using Xunit;

namespace LorreVo.Tests
{
	public class DbCacheTests : HttpMessageHandler, IConnectivityService, IDeviceInformationService, IAuthorizationUIService, IPathService, IWebViewCacheClearingService
	{
		/// <summary>
		/// xUnit makes a new instance for each test, so every test gets its own folder and starts
		/// from an empty database.
		/// </summary>
		readonly string _root = Path.Combine(Path.GetTempPath(), "lorrevo-db-" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// Keyed by the path after the api prefix, without the query string.
		/// </summary>
		readonly Dictionary<string, string> _answers = new Dictionary<string, string>();
		/// <summary>
		/// Each entry is "METHOD path?query body", in the order the requests arrived.
		/// </summary>
		readonly List<string> _requests = new List<string>();
		readonly DatabaseService _db;
		readonly DbCacheDataSource _cache;
		readonly CancellationToken _none = CancellationToken.None;
		/// <summary>
		/// When set, every send throws before anything is recorded.
		/// </summary>
		bool _offline;
		int _webCacheWipes;

		public bool IsInternetConnectionAvailable { get; set; } = true;
		public string GetDeviceDefaultName() => "Test phone";
		public string GetDeviceLanguage() => "en";
		public string GetDeviceRegion() => "US";
		void IAuthorizationUIService.ShowAuthorizationUI(OAuth2Authenticator auth, string redirectUrl) { }
		public string CacheFolder => _root;
		public string LogsDirectory => Path.Combine(_root, "logs");
		public string UnhandledCrashLogDirectory => Path.Combine(_root, "fatalLogs");
		void IWebViewCacheClearingService.RemoveAllCachedResponses() => _webCacheWipes++;

		public DbCacheTests()
		{
			// CacheFolder points here, so the folder is created before the database service is
			// built on it.
			Directory.CreateDirectory(_root);
			if (!Mvx.IoCProvider.CanResolve(typeof(ILogManager)))
				Mvx.IoCProvider.RegisterSingleton<ILogManager>(new LogManager(this));
			var api = new ApiDataSource(new WebRequestService(new AuthorizationService(new AuthConfig(), this), this, new XamarinEssentials(), this, this));
			_db = new DatabaseService("cache", this);
			// A random key per test run for the encrypted database.
			_db.SetEncryptionKey(Guid.NewGuid().ToString());
			// The same ApiDataSource fills every source argument, so all lists come from the
			// handler above.
			_cache = new DbCacheDataSource(_db, api, api, api, api, this, api);
			_cache.Setup();
		}

		// The in-test server: answers by path from _answers and records each request; offline, it fails as the
		// network stack does (unreachable server, or the platform's own error once the device reports no connection).
		protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
		{
			if (_offline)
				throw IsInternetConnectionAvailable ? new HttpRequestException("server unreachable") : new IOException("network is down");
			// AbsolutePath carries no query, so "notifications/all?sinceUtc=..." still finds the
			// "notifications/all" key.
			var path = request.RequestUri.AbsolutePath.Substring("/api/".Length);
			_requests.Add(request.Method + " " + request.RequestUri.PathAndQuery.Substring("/api/".Length) + " " + (request.Content == null ? "" : await request.Content.ReadAsStringAsync()));
			// Any path without an answer gets a 404.
			return _answers.TryGetValue(path, out var json)
				? new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(json), RequestMessage = request }
				: new HttpResponseMessage(HttpStatusCode.NotFound) { RequestMessage = request };
		}

		/// <summary>
		/// Used both alone and inside its board's list, so the single-chart and list answers agree.
		/// </summary>
		const string Revenue = "{\"Id\":100,\"EngagementId\":1,\"DashboardId\":10,\"DisplayName\":\"Revenue\",\"Tags\":[{\"Id\":3,\"Name\":\"Ops\"}]}";

		void Serve()
		{
			_answers["engagements"] = "[{\"Id\":1,\"DisplayName\":\"Acme\",\"LastModifiedDate\":\"2024-05-01T00:00:00Z\"},{\"Id\":2,\"DisplayName\":\"Beta\"}]";
			_answers["dashboards/1/items"] = "[{\"Id\":10,\"EngagementId\":1,\"DisplayName\":\"Sales\"}]";
			_answers["charts/100"] = Revenue;
			_answers["charts/10/items"] = "[" + Revenue + ",{\"Id\":101,\"EngagementId\":1,\"DashboardId\":10,\"DisplayName\":\"Costs\",\"Tags\":[]}]";
			// An empty body still answers the rating post with 200.
			_answers["charts/100/useful"] = "";
			_answers["summary"] = "{\"EngagementCount\":2}";
		}

		// J7/J8/J9/J11/J15/J20/J31: lists are stored and answered offline; a forced refresh replaces them; charts show cache marks, clicks
		// and the kept rating; the summary follows the service whenever it answers and is stored for offline.
		[Fact]
		public async Task ListsReadThroughTheCache()
		{
			Serve();
			Assert.Equal(2, (await _cache.GetSummary(false, _none)).EngagementCount);
			_answers["summary"] = "{\"EngagementCount\":1}";
			// The summary is fetched again without a forced refresh, unlike the lists below.
			Assert.Equal(1, (await _cache.GetSummary(false, _none)).EngagementCount);
			Assert.Equal(2, (await _cache.GetEngagementList(false, _none)).Length);
			_answers["engagements"] = "[{\"Id\":1,\"DisplayName\":\"Acme 2\"}]";
			// Without a forced refresh the stored two engagements come back, though the server now
			// lists one.
			Assert.Equal(2, (await _cache.GetEngagementList(false, _none)).Length);
			// A forced refresh replaces the stored list with the server's.
			Assert.Equal("Acme 2", Assert.Single(await _cache.GetEngagementList(true, _none)).DisplayName);
			Assert.Equal(10, Assert.Single(await _cache.GetBoards(1, true, _none)).Id);
			Assert.Equal(100, (await _cache.GetZone(100, false, _none)).Id);
			Assert.Equal(2, (await _cache.GetZones(10, false, _none)).Length);
			_cache.OnChartCached(100);
			_cache.OnChartClicked(100);
			_cache.OnChartClicked(100);
			await _cache.RateChartAsUseful(100, _none);

			_offline = true;
			// The connection is still reported, so sends throw HttpRequestException and the stored
			// answers are used.
			Assert.Equal(1, (await _cache.GetSummary(false, _none)).EngagementCount);
			Assert.Equal("Acme 2", Assert.Single(await _cache.GetEngagementList(true, _none)).DisplayName);
			// From here sends throw IOException, as the platform does with no connection; the
			// stored board still comes back.
			IsInternetConnectionAvailable = false;
			Assert.Equal(10, Assert.Single(await _cache.GetBoards(1, true, _none)).Id);
			var charts = (await _cache.GetZones(10, true, _none)).OrderBy(c => c.Id).ToArray();
			Assert.Equal((true, 2, (bool?)true, "Ops"), (charts[0].IsCached, charts[0].UserClicks, charts[0].IsUseful, charts[0].Tags.Single().Name));
			Assert.True((DateTime.UtcNow - charts[0].CacheDate).TotalMinutes < 1);
			// Chart 101 keeps the defaults: not cached, no clicks, no rating.
			Assert.Equal((false, 0, (bool?)null), (charts[1].IsCached, charts[1].UserClicks, charts[1].IsUseful));
			Assert.True(await _cache.GetRateForChart(100, _none));
			// Board list 2 was never stored, so an offline read has nothing to fall back on.
			await Assert.ThrowsAsync<NoInternetConnectionException>(() => _cache.GetBoards(2, true, _none));

			_cache.ClearCacheForCharts(new[] { 100 });
			Assert.False((await _cache.GetZone(100, false, _none)).IsCached);
		}

		// J1/J20/J28: the stored ids go to the cache check; a new user's login wipes the cache, web views included.
		[Fact]
		public async Task CacheCheckAndUserChange()
		{
			Serve();
			_answers["mobilecache/validate"] = "true";
			// With nothing stored, a refresh is needed and the server is not asked.
			Assert.True(await _cache.NeedsCacheRefreshing());
			Assert.Empty(_requests);

			await _cache.GetEngagementList(false, _none);
			await _cache.GetBoards(1, false, _none);
			await _cache.GetZones(10, false, _none);
			// The server answers "true" and no refresh is needed; the body sent carries each
			// stored id with its last update date and its parent's id.
			Assert.False(await _cache.NeedsCacheRefreshing());
			var body = _requests.Last();
			Assert.StartsWith("POST mobilecache/validate ", body);
			// Engagement 1 is sent with its LastModifiedDate; engagement 2, board 10 and the
			// charts have none.
			Assert.Contains("{\"Id\":1,\"LastUpdateDate\":\"2024-05-01T00:00:00", body);
			Assert.Contains("{\"Id\":10,\"LastUpdateDate\":null,\"ParentId\":1}", body);
			Assert.Contains("{\"Id\":101,\"LastUpdateDate\":null,\"ParentId\":10}", body);

			_cache.OnLoggedIn("anna");
			// Signing in as the same user again keeps the cache and leaves the web views alone.
			_cache.OnLoggedIn("anna");
			Assert.False(await _cache.NeedsCacheRefreshing());
			Assert.Equal(0, _webCacheWipes);
			// A different user wipes the cache: the check then needs a refresh without any
			// request, and the web-view cache is cleared once.
			_cache.OnLoggedIn("bob");
			_requests.Clear();
			Assert.True(await _cache.NeedsCacheRefreshing());
			Assert.Empty(_requests);
			Assert.Equal(1, _webCacheWipes);
		}

		// J21: alerts are fetched in the background since the last check, kept once each, and read once the list is shown.
		[Fact]
		public async Task AlertsUnreadCount()
		{
			_answers["notifications/all"] = "[{\"Title\":\"a\",\"Message\":\"one\",\"CreatedAt\":\"2024-05-01T10:00:00Z\"},{\"Title\":\"b\",\"Message\":\"two\",\"CreatedAt\":\"2024-05-02T10:00:00Z\"}]";
			_cache.RefreshNotificationList(true, _none, _db.SharedConnection);
			// The refresh runs in the background; this polls every 50 ms for at most 20 seconds
			// until the status reaches 2.
			for (var i = 0; i < 400 && _cache.GetNotificationsStatus() < 2; i++)
				await Task.Delay(50);
			Assert.Equal(2, _cache.GetNotificationsStatus());
			// The first fetch sends an empty since time.
			Assert.Equal("GET notifications/all?sinceUtc= ", _requests.Single());

			_answers["notifications/all"] = "[{\"Title\":\"b\",\"Message\":\"two\",\"CreatedAt\":\"2024-05-02T10:00:00Z\"},{\"Title\":\"c\",\"Message\":\"three\",\"CreatedAt\":\"2024-05-03T10:00:00Z\"}]";
			// The second fetch sends the time of the last check; "two" comes again and is kept
			// once, so 2 + 2 - 1 = 3 alerts are stored.
			Assert.Equal(3, (await _cache.GetNotificationsList(true, true, _none)).Length);
			Assert.Matches("sinceUtc=20\\d\\d-.+Z ", _requests.Last());
			Assert.Equal(3, _cache.GetNotificationsStatus());

			_offline = true;
			// Shown offline, the stored alerts come back newest first and are all marked read, so
			// the status drops to 0.
			var shown = await _cache.GetNotificationsList(false, false, _none);
			Assert.Equal(new[] { "three", "two", "one" }, shown.Select(n => n.Message));
			Assert.Equal(0, _cache.GetNotificationsStatus());
		}
	}
}
