/*
 * Checks three pieces of the core in isolation: message validation, app-link building and parsing,
 * and how WebRequestService turns HTTP answers into data or exceptions. The class is its own HTTP
 * handler and also stands in for the connectivity, device, authorization-UI and log-folder
 * services, so the services under test are wired straight to it. SendAsync records the last
 * request and returns whatever the current _answer delegate builds. Each step of the web test
 * therefore sets _answer, or the connectivity flag, before the call it checks.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using LoggingServices;
using LoggingServices.Services;
using LorreVo.Auth;
using LorreVo.Core;
using LorreVo.Core.Contracts.Services;
using LorreVo.Core.Exceptions;
using LorreVo.Core.Helpers;
using LorreVo.Core.Services;
using MvvmCross;
using Xamarin.Auth;
using Xunit;
using static LorreVo.Core.Helpers.UrlGeneratorAndParser;

namespace LorreVo.Tests
{
	public class CoreRulesTests : HttpMessageHandler, IConnectivityService, IDeviceInformationService, IAuthorizationUIService, ILogDirectoryProvider
	{
		const string Root = "https://rapport.fentavio.com";
		Func<HttpRequestMessage, HttpResponseMessage> _answer;
		/// <summary>
		/// Keeps the last request sent, so assertions after a call can read the final URI and
		/// headers the service produced.
		/// </summary>
		HttpRequestMessage _request;
		bool _disposed;

		public bool IsInternetConnectionAvailable { get; set; } = true;
		public string GetDeviceDefaultName() => "Test phone";
		public string GetDeviceLanguage() => "en";
		public string GetDeviceRegion() => "US";
		void IAuthorizationUIService.ShowAuthorizationUI(OAuth2Authenticator auth, string redirectUrl) { }
		/// <summary>
		/// The Guid gives each class instance its own log folder path under the temp directory.
		/// </summary>
		readonly string _root = Path.Combine(Path.GetTempPath(), "lorrevo-core-" + Guid.NewGuid().ToString("N"));
		public string LogsDirectory => Path.Combine(_root, "logs");
		public string UnhandledCrashLogDirectory => Path.Combine(_root, "fatalLogs");

		/// <summary>
		/// Disposal only sets the flag; SendAsync then throws ObjectDisposedException instead of
		/// answering.
		/// </summary>
		protected override void Dispose(bool disposing) => _disposed = true;

		protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
		{
			ObjectDisposedException.ThrowIf(_disposed, this);
			_request = request;
			var response = _answer(request);
			response.RequestMessage ??= request;
			return Task.FromResult(response);
		}

		// J25/J26: a bug report or contact message is sent only when it is neither empty, the hint, too long nor unsafe.
		[Fact]
		public void ValidateMessage()
		{
			// Whitespace-only input is treated as empty.
			Assert.Equal((false, "The message cannot be empty."), " ".ValidateMessage());
			// The input placeholder text itself counts as no message.
			Assert.Equal((false, Resources.MessageCannotBeEmpty), Resources.ContactUsInputPlaceholder.ValidateMessage());
			// One character over the limit is rejected.
			Assert.Equal((false, Resources.MessageIsTooLong), new string('a', Constants.LimitOfCharactersInReportMessage + 1).ValidateMessage());
			Assert.Equal((false, Resources.MessageContainsInappropriateChars), "a <b> c".ValidateMessage());
			// A valid message returns true with a null error; the word "empty" inside a sentence
			// does not trip the emptiness check.
			Assert.Equal((true, (string)null), "The chart is empty.".ValidateMessage());
		}

		// J24: app links are built and read back for engagements, boards and charts; other sites are not the app's.
		[Fact]
		public void UrlGeneratorAndParser()
		{
			Assert.Equal(Root + "/", GenerateUrl());
			Assert.Equal(Root + "/engagements/5", GenerateUrl(5));
			Assert.Equal(Root + "/engagements/5/dashboards/7", GenerateUrl(5, 7));
			var chart = GenerateUrl(5, 7, 9);
			Assert.Equal(Root + "/engagements/5/dashboards/7/charts/9", chart);

			// Parsing keeps only the deepest id: a chart link gives (0, 0, 9), with the engagement
			// and board ids left at zero.
			Assert.True(ParseUrl(chart, out var e, out var b, out var z));
			Assert.Equal((0, 0, 9), (e, b, z));
			// Path segments match regardless of case.
			Assert.True(ParseUrl(Root + "/Engagements/5/Dashboards/7", out e, out b, out z));
			Assert.Equal((0, 7, 0), (e, b, z));
			Assert.True(ParseUrl(Root + "/engagements/5", out e, out b, out z));
			Assert.Equal((5, 0, 0), (e, b, z));
			Assert.False(ParseUrl("https://other.example/engagements/5", out e, out b, out z));
		}

		// Every backend read and post, J6, J31: answers become data or the exceptions the screens act on, over the same handler.
		[Fact]
		public async Task WebRequestStatusMapping()
		{
			// The MvvmCross container is shared by all tests, so the log manager is registered
			// only if no earlier test did it.
			if (!Mvx.IoCProvider.CanResolve(typeof(ILogManager)))
				Mvx.IoCProvider.RegisterSingleton<ILogManager>(new LogManager(this));
			// The class fills several constructor slots, so every request the service makes lands
			// in SendAsync above.
			var service = new WebRequestService(new AuthorizationService(new AuthConfig(), this), this, new XamarinEssentials(), this, this);
			var none = CancellationToken.None;

			_answer = r => new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent("[1,2]") };
			Assert.Equal(new[] { 1, 2 }, await service.GetAsync<int[]>("engagements", none));
			// A relative path is resolved under the local base address with an api prefix:
			// "engagements" becomes /api/engagements.
			Assert.Equal("http://127.0.0.1:5080/api/engagements", _request.RequestUri.AbsoluteUri);
			Assert.Equal("Phone", string.Join("", _request.Headers.GetValues("Is-Mobile-Device")));

			_answer = r => new HttpResponseMessage(HttpStatusCode.Unauthorized);
			await Assert.ThrowsAsync<UnauthorizedAccessException>(() => service.GetAsync<int[]>("engagements", none));
			// A 200 answer whose final request is the login page counts as a lost session, so
			// GetStreamAsync throws UnauthorizedAccessException despite the OK status.
			_answer = r => new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent("<html/>"), RequestMessage = new HttpRequestMessage(HttpMethod.Get, "http://127.0.0.1:5080/account/login?returnUrl=%2Fcharts%2F9") };
			await Assert.ThrowsAsync<UnauthorizedAccessException>(() => service.GetStreamAsync("http://127.0.0.1:5080/charts/9", none));
			_answer = r => new HttpResponseMessage(HttpStatusCode.Forbidden);
			await Assert.ThrowsAsync<InsufficientPermissionsException>(() => service.GetAsync<int[]>("dashboards/3", none));
			_answer = r => new HttpResponseMessage(HttpStatusCode.NotFound);
			// A 404 surfaces as a plain HttpRequestException, for posts as well as reads.
			await Assert.ThrowsAsync<HttpRequestException>(() => service.GetAsync<int[]>("dashboards/3", none));
			await Assert.ThrowsAsync<HttpRequestException>(() => service.PostAsync<bool>("checkcache", "{}", none));

			_answer = r => new HttpResponseMessage(HttpStatusCode.InternalServerError);
			await Assert.ThrowsAsync<InternalServerException>(() => service.PostAsync("bugreport", "{}", none));
			// With the send failing and the device reporting no connection, the failure is raised
			// as NoInternetConnectionException rather than the raw HttpRequestException.
			_answer = r => throw new HttpRequestException("network is down");
			IsInternetConnectionAvailable = false;
			await Assert.ThrowsAsync<NoInternetConnectionException>(() => service.PostAsync("bugreport", "{}", none));
		}
	}
}
