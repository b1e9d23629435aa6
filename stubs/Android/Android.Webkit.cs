// Stand-in for Android.Webkit of Mono.Android: a WebView that fetches pages with the cookie store's cookies, keeps a cache and a history, and runs no script.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace Android.Webkit
{
	public enum CacheModes { Default = -1, Normal = 0, CacheElseNetwork = 1, NoCache = 2, CacheOnly = 3 }
	public enum ClientError { Unknown = -1, HostLookup = -2, Connect = -6, Io = -7, Timeout = -8, RedirectLoop = -9, UnsupportedScheme = -10 }

	public class WebSettings : Java.Lang.Object
	{
		public enum RenderPriority { Normal = 0, High = 1, Low = 2 }
		internal WebSettings() { }
		public bool JavaScriptEnabled { get; set; }
		public bool DomStorageEnabled { get; set; }
		public CacheModes CacheMode { get; set; } = CacheModes.Default;
		public bool LoadWithOverviewMode { get; set; }
		public bool UseWideViewPort { get; set; }
		public bool BuiltInZoomControls { get; set; }
		public bool DisplayZoomControls { get; set; } = true;
		public bool AllowFileAccess { get; set; }
		public int MinimumFontSize { get; set; } = 8;
		public bool SupportZoom { get; private set; } = true;
		public bool AppCacheEnabled { get; private set; }
		public RenderPriority Priority { get; private set; }
		public void SetSupportZoom(bool support) => SupportZoom = support;
		public void SetAppCacheEnabled(bool flag) => AppCacheEnabled = flag;
		public void SetRenderPriority(RenderPriority priority) => Priority = priority;
	}

	public interface IWebResourceRequest
	{
		Android.Net.Uri Url { get; }
		bool IsForMainFrame { get; }
		bool IsRedirect { get; }
	}

	sealed class WebResourceRequest : Java.Lang.Object, IWebResourceRequest
	{
		public WebResourceRequest(string url, bool isRedirect) => (Url, IsRedirect) = (Android.Net.Uri.Parse(url), isRedirect);
		public Android.Net.Uri Url { get; }
		/// <summary>
		/// Always true, unlike Android, which gives false for subresource requests; this stub
		/// fetches only the main page.
		/// </summary>
		public bool IsForMainFrame => true;
		public bool IsRedirect { get; }
	}

	public class WebResourceResponse : Java.Lang.Object
	{
		public WebResourceResponse(string mimeType, int statusCode, string reasonPhrase) => (MimeType, StatusCode, ReasonPhrase) = (mimeType, statusCode, reasonPhrase);
		public string MimeType { get; }
		public int StatusCode { get; }
		public string ReasonPhrase { get; }
		public override string ToString() => $"{StatusCode} {ReasonPhrase}";
	}

	public class WebResourceError : Java.Lang.Object
	{
		internal WebResourceError(ClientError errorCode, string description) => (ErrorCode, Description) = (errorCode, description);
		public ClientError ErrorCode { get; }
		public string Description { get; }
		public override string ToString() => $"{ErrorCode} {Description}";
	}

	public class HttpAuthHandler : Java.Lang.Object
	{
		internal readonly TaskCompletionSource<string> Answer = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
		readonly bool _firstAttempt;
		internal HttpAuthHandler(bool firstAttempt) => _firstAttempt = firstAttempt;
		/// <summary>False once the server has refused the credentials given for this request.</summary>
		public bool UseHttpAuthUsernamePassword() => _firstAttempt;
		public void Proceed(string username, string password) => Answer.TrySetResult(Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password)));
		public void Cancel() => Answer.TrySetResult(null);
	}

	public class WebHistoryItem : Java.Lang.Object
	{
		internal WebHistoryItem(string url) => Url = url;
		public string Url { get; }
	}

	public class WebBackForwardList : Java.Lang.Object
	{
		readonly List<string> _urls;
		internal WebBackForwardList(List<string> urls, int currentIndex) => (_urls, CurrentIndex) = (urls, currentIndex);
		public int CurrentIndex { get; }
		public int Size => _urls.Count;
		public WebHistoryItem GetItemAtIndex(int index) => index >= 0 && index < _urls.Count ? new WebHistoryItem(_urls[index]) : null;
	}

	public interface IDownloadListener { void OnDownloadStart(string url, string userAgent, string contentDisposition, string mimetype, long contentLength); }

	public interface IValueCallback { void OnReceiveValue(Java.Lang.Object value) { } }

	[AttributeUsage(AttributeTargets.Method)] public sealed class JavascriptInterfaceAttribute : Attribute { }

	public class WebStorage : Java.Lang.Object
	{
		public static WebStorage Instance { get; } = new WebStorage();
		/// <summary>
		/// Does nothing, unlike Android, which deletes the stored web data.
		/// </summary>
		public void DeleteAllData() { }
	}

	public class CookieManager : Java.Lang.Object
	{
		sealed class Cookie { public string Domain, Name, Value, Path = "/"; public bool HostOnly = true; public DateTimeOffset? Expires; }
		readonly List<Cookie> _cookies = new List<Cookie>();
		CookieManager() => Load();
		public static CookieManager Instance { get; } = new CookieManager();
		static string File => System.IO.Path.Combine(Stubs.Phone.DataDir, "app_webview", "Cookies");

		static System.Uri Parse(string url) => System.Uri.TryCreate(url.Contains("://") ? url : "http://" + url, UriKind.Absolute, out var uri) ? uri : null;

		/// <summary>
		/// Only the domain, path, max-age and expires attributes are read; secure, httponly and
		/// samesite are ignored. A domain attribute is taken without checking it against the URL's
		/// host, where Android refuses a cookie whose domain does not match.
		/// </summary>
		public void SetCookie(string url, string value)
		{
			var uri = Parse(url);
			if (uri == null || string.IsNullOrEmpty(value) || !value.Contains('=')) return;
			var parts = value.Split(';').Select(p => p.Trim()).ToArray();
			var cookie = new Cookie { Domain = uri.Host, Name = parts[0].Substring(0, parts[0].IndexOf('=')).Trim(), Value = parts[0].Substring(parts[0].IndexOf('=') + 1).Trim() };
			foreach (var part in parts.Skip(1))
			{
				var key = part.Split('=')[0].Trim().ToLowerInvariant();
				var arg = part.Contains('=') ? part.Substring(part.IndexOf('=') + 1).Trim() : "";
				if (key == "domain" && arg.Length > 0) { cookie.Domain = arg.TrimStart('.'); cookie.HostOnly = false; }
				else if (key == "path" && arg.StartsWith("/")) cookie.Path = arg;
				else if (key == "max-age" && long.TryParse(arg, out var seconds)) cookie.Expires = DateTimeOffset.UtcNow.AddSeconds(seconds);
				else if (key == "expires" && cookie.Expires == null && DateTimeOffset.TryParse(arg.Replace("-", " "), out var expires)) cookie.Expires = expires;
			}
			lock (_cookies)
			{
				_cookies.RemoveAll(c => c.Domain == cookie.Domain && c.Name == cookie.Name && c.Path == cookie.Path);
				if (cookie.Expires == null || cookie.Expires > DateTimeOffset.UtcNow) _cookies.Add(cookie);
			}
		}

		public string GetCookie(string url)
		{
			var uri = Parse(url);
			if (uri == null) return null;
			lock (_cookies)
			{
				var matching = _cookies.Where(c => (c.Expires == null || c.Expires > DateTimeOffset.UtcNow)
					&& (uri.Host == c.Domain || !c.HostOnly && uri.Host.EndsWith("." + c.Domain)) && uri.AbsolutePath.StartsWith(c.Path)).ToList();
				return matching.Count == 0 ? null : string.Join("; ", matching.Select(c => c.Name + "=" + c.Value));
			}
		}

		public void RemoveAllCookies(IValueCallback callback)
		{
			bool removed;
			lock (_cookies) { removed = _cookies.Count > 0; _cookies.Clear(); }
			// The callback runs before this method returns, on the calling thread, where Android
			// reports the result later.
			callback?.OnReceiveValue(new Java.Lang.Boxed(removed));
		}

		public void Flush()
		{
			lock (_cookies)
			{
				Directory.CreateDirectory(System.IO.Path.GetDirectoryName(File));
				System.IO.File.WriteAllLines(File, _cookies.Select(c => string.Join("\t", c.Domain, c.HostOnly, c.Path, c.Expires?.ToUnixTimeSeconds().ToString() ?? "", c.Name, c.Value)));
			}
		}

		void Load()
		{
			if (!System.IO.File.Exists(File)) return;
			foreach (var f in System.IO.File.ReadAllLines(File).Select(l => l.Split('\t')).Where(f => f.Length == 6))
				_cookies.Add(new Cookie { Domain = f[0], HostOnly = f[1] == "True", Path = f[2], Expires = f[3].Length > 0 ? DateTimeOffset.FromUnixTimeSeconds(long.Parse(f[3])) : null, Name = f[4], Value = f[5] });
		}
	}

	public class WebViewClient : Java.Lang.Object
	{
		public virtual void OnPageStarted(WebView view, string url, Bitmap favicon) { }
		public virtual void OnPageFinished(WebView view, string url) { }
		public virtual void OnReceivedError(WebView view, [Android.Runtime.GeneratedEnum] ClientError errorCode, string description, string failingUrl) { }
		public virtual void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error)
		{
			if (request.IsForMainFrame) OnReceivedError(view, error.ErrorCode, error.Description, request.Url.ToString());
		}
		public virtual void OnReceivedHttpError(WebView view, IWebResourceRequest request, WebResourceResponse errorResponse) { }
		public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
		public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) => ShouldOverrideUrlLoading(view, request.Url.ToString());
		public virtual void OnReceivedHttpAuthRequest(WebView view, HttpAuthHandler handler, string host, string realm) => handler.Cancel();
	}

	public class WebView : View
	{
		sealed class Page { public int Status; public string Reason, FinalUrl, ContentType, Body, Disposition; }

		const string UserAgent = "Mozilla/5.0 (Linux; Android 14; Pixel 7; wv) AppleWebKit/537.36 (KHTML, like Gecko) Version/4.0 Chrome/120.0.0.0 Mobile Safari/537.36";
		static readonly HttpClient Http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false }) { Timeout = TimeSpan.FromSeconds(30) };
		static string CacheDir => System.IO.Path.Combine(Stubs.Phone.DataDir, "cache", "WebView");
		readonly Dictionary<string, Java.Lang.Object> _interfaces = new Dictionary<string, Java.Lang.Object>();
		List<string> _history = new List<string>();
		int _index = -1, _generation;
		WebViewClient _client = new WebViewClient();
		IDownloadListener _downloadListener;

		public WebView(Context context) : base(context) { }
		public WebView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public static void SetWebContentsDebuggingEnabled(bool enabled) => Stubs.Phone.WebContentsDebugging = enabled;
		public static void EnableSlowWholeDocumentDraw() { }
		public WebSettings Settings { get; } = new WebSettings();
		public string Url { get; private set; }
		public string Html { get; private set; }
		public string PageText => Html == null ? null : Regex.Replace(WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(Html, @"<(script|style)\b.*?</\1\s*>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase), "<[^>]*>", " ")), @"\s+", " ").Trim();
		public bool IsLoading { get; private set; }
		public bool Paused { get; private set; }
		public bool TimersPaused { get; private set; }
		public IReadOnlyDictionary<string, Java.Lang.Object> JavascriptInterfaces => _interfaces;

		public void SetWebViewClient(WebViewClient client) => _client = client ?? new WebViewClient();
		public void AddJavascriptInterface(Java.Lang.Object obj, string name) => _interfaces[name] = obj;
		public void SetDownloadListener(IDownloadListener listener) => _downloadListener = listener;
		public void OnResume() => Paused = false;
		public void OnPause() => Paused = true;
		public void ResumeTimers() => TimersPaused = false;
		public void PauseTimers() => TimersPaused = true;
		/// <summary>
		/// Scale, form data and SSL choices are not kept, so these three calls do nothing, unlike
		/// Android.
		/// </summary>
		public void SetInitialScale(int scaleInPercent) { }
		public void ClearFormData() { }
		public void ClearSslPreferences() { }
		public void ClearCache(bool includeDiskFiles) { if (includeDiskFiles && Directory.Exists(CacheDir)) Directory.Delete(CacheDir, true); }
		public WebBackForwardList CopyBackForwardList() => new WebBackForwardList(_history.ToList(), _index);
		public bool CanGoBack() => _index > 0;
		/// <summary>
		/// Going back fetches the earlier URL again rather than restoring the earlier page as
		/// Android does.
		/// </summary>
		public void GoBack() { if (CanGoBack()) Load(_history[--_index], false); }
		public void ClearHistory() { _history = _index >= 0 ? new List<string> { _history[_index] } : new List<string>(); _index = _history.Count - 1; }
		public void StopLoading() { _generation++; IsLoading = false; }
		public void Reload() { if (Url != null) Load(Url, false); }
		public void LoadUrl(string url) => Load(url, true);
		/// <summary>
		/// No script runs: the callback is posted with the string null whatever the script is,
		/// where Android passes the script's JSON result.
		/// </summary>
		public void EvaluateJavascript(string script, IValueCallback resultCallback) => Android.App.Application.SynchronizationContext.Post(_ => resultCallback?.OnReceiveValue(new Java.Lang.Boxed("null")), null);

		public void FollowLink(string url)
		{
			if (!_client.ShouldOverrideUrlLoading(this, new WebResourceRequest(url, false))) Load(url, true);
		}

		async void Load(string url, bool addToHistory)
		{
			var generation = ++_generation;
			var requested = url;
			await Task.Yield();
			if (generation != _generation) return;
			IsLoading = true;
			Url = url;
			Page page = null;
			ClientError error = 0;
			string description = null;
			var cacheOnly = Settings.CacheMode == CacheModes.CacheOnly;
			var cached = Settings.CacheMode == CacheModes.CacheElseNetwork || cacheOnly ? ReadCache(url) : null;
			try
			{
				// Only http and https URLs are fetched, and about:blank gives an empty page. Any
				// other scheme, including file and data, ends in an unknown-scheme error, where
				// Android can load such URLs.
				if (cached != null) page = cached;
				else if (cacheOnly) (error, description) = (ClientError.Unknown, "net::ERR_CACHE_MISS");
				else if (!url.StartsWith("http://") && !url.StartsWith("https://")) (error, description) = url == "about:blank" ? (0, null) : (ClientError.UnsupportedScheme, "net::ERR_UNKNOWN_URL_SCHEME");
				else
				{
					string authorization = null;
					for (var redirects = 0; ; redirects++)
					{
						if (!Stubs.Phone.NetworkOn) { (error, description) = (ClientError.HostLookup, "net::ERR_INTERNET_DISCONNECTED"); break; }
						if (redirects > 20) { (error, description) = (ClientError.RedirectLoop, "net::ERR_TOO_MANY_REDIRECTS"); break; }
						// This phone reaches only this machine and the Power BI sign-in's stand-in: any other host is not found.
						if (!(System.Uri.TryCreate(url, UriKind.Absolute, out var target) && (target.IsLoopback || target.Host == Dns.GetHostName() || Stubs.Phone.PowerBiHosts.Contains(target.Host)))) { (error, description) = (ClientError.HostLookup, "net::ERR_NAME_NOT_RESOLVED"); break; }
						var (response, location, challenge) = await Fetch(url, authorization);
						if (generation != _generation) return;
						if (location != null)
						{
							var next = new System.Uri(new System.Uri(url), location).ToString();
							if (_client.ShouldOverrideUrlLoading(this, new WebResourceRequest(next, true))) { IsLoading = false; return; }
							Url = url = next;
							continue;
						}
						if (challenge != null)
						{
							var handler = new HttpAuthHandler(authorization == null);
							var realm = Regex.Match(challenge, "realm=\"([^\"]*)\"").Groups[1].Value;
							_client.OnReceivedHttpAuthRequest(this, handler, new System.Uri(url).Host, realm);
							authorization = await handler.Answer.Task;
							if (generation != _generation) return;
							if (authorization != null) continue;
						}
						page = response;
						// Only 2xx answers are cached, under both the requested and the final URL,
						// whatever the cache mode or Cache-Control headers say; Android follows
						// HTTP caching rules. A cache hit is read back as 200 OK.
						if (page.Status >= 200 && page.Status < 300) WriteCache(requested, page);
						break;
					}
				}
			}
			catch (HttpRequestException e)
			{
				(error, description) = (e.InnerException as SocketException)?.SocketErrorCode switch
				{
					SocketError.HostNotFound or SocketError.NoData => (ClientError.HostLookup, "net::ERR_NAME_NOT_RESOLVED"),
					SocketError.ConnectionRefused => (ClientError.Connect, "net::ERR_CONNECTION_REFUSED"),
					SocketError.TimedOut => (ClientError.Timeout, "net::ERR_CONNECTION_TIMED_OUT"),
					_ => (ClientError.Io, "net::ERR_FAILED")
				};
			}
			catch (TaskCanceledException) { (error, description) = (ClientError.Timeout, "net::ERR_TIMED_OUT"); }
			if (generation != _generation) return;

			if (page != null && (page.Disposition?.StartsWith("attachment") == true || !(page.ContentType ?? "text/html").StartsWith("text/")))
			{
				IsLoading = false;
				Url = _index >= 0 ? _history[_index] : null;
				_downloadListener?.OnDownloadStart(url, UserAgent, page.Disposition, page.ContentType, page.Body.Length);
				return;
			}
			Url = url = page?.FinalUrl ?? url;
			// As on Android, a page starts once its answer is known; a navigation that turns into a download starts none.
			_client.OnPageStarted(this, url, null);
			Html = page?.Body ?? (description == null ? "" : $"<html><body><h2>Webpage not available</h2><p>{WebUtility.HtmlEncode(url)}</p><p>{description}</p></body></html>");
			if (addToHistory && (_index < 0 || _history[_index] != url))
			{
				_history.RemoveRange(_index + 1, _history.Count - _index - 1);
				_history.Add(url);
				_index++;
			}
			var request = new WebResourceRequest(url, false);
			if (description != null) _client.OnReceivedError(this, request, new WebResourceError(error, description));
			else if (page != null && page.Status >= 400) _client.OnReceivedHttpError(this, request, new WebResourceResponse(page.ContentType, page.Status, page.Reason));
			if (generation != _generation) return;
			IsLoading = false;
			_client.OnPageFinished(this, url);
		}

		async Task<(Page page, string location, string challenge)> Fetch(string url, string authorization)
		{
			var target = new System.Uri(url);
			var powerBi = Stubs.Phone.PowerBiHosts.Contains(target.Host);
			using var request = new HttpRequestMessage(HttpMethod.Get, powerBi ? new System.Uri(Stubs.Phone.PowerBiSignIn, target.PathAndQuery) : target);
			if (powerBi) request.Headers.Host = target.Host;
			request.Headers.TryAddWithoutValidation("User-Agent", UserAgent);
			request.Headers.TryAddWithoutValidation("X-Requested-With", Context?.PackageName ?? "");
			if (CookieManager.Instance.GetCookie(url) is string cookie) request.Headers.TryAddWithoutValidation("Cookie", cookie);
			if (authorization != null) request.Headers.Authorization = new AuthenticationHeaderValue("Basic", authorization);
			using var response = await Http.SendAsync(request);
			if (response.Headers.TryGetValues("Set-Cookie", out var setCookies))
				foreach (var setCookie in setCookies) CookieManager.Instance.SetCookie(url, setCookie);
			var status = (int)response.StatusCode;
			if (status >= 300 && status < 400 && response.Headers.Location != null) return (null, response.Headers.Location.OriginalString, null);
			var challenge = status == 401 ? response.Headers.WwwAuthenticate.FirstOrDefault()?.ToString() : null;
			var page = new Page
			{
				Status = status, Reason = response.ReasonPhrase, FinalUrl = url, ContentType = response.Content.Headers.ContentType?.MediaType,
				Disposition = response.Content.Headers.ContentDisposition?.ToString(), Body = await response.Content.ReadAsStringAsync()
			};
			return (page, null, challenge);
		}

		static string CacheFile(string url) => System.IO.Path.Combine(CacheDir, Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(url))));

		static Page ReadCache(string url)
		{
			if (!System.IO.File.Exists(CacheFile(url))) return null;
			var lines = System.IO.File.ReadAllText(CacheFile(url)).Split('\n', 4);
			return new Page { Status = 200, Reason = "OK", FinalUrl = lines[0], ContentType = lines[1].Length == 0 ? null : lines[1], Disposition = lines[2].Length == 0 ? null : lines[2], Body = lines[3] };
		}

		static void WriteCache(string url, Page page)
		{
			Directory.CreateDirectory(CacheDir);
			var text = string.Join("\n", page.FinalUrl, page.ContentType, page.Disposition, page.Body);
			System.IO.File.WriteAllText(CacheFile(url), text);
			System.IO.File.WriteAllText(CacheFile(page.FinalUrl), text);
		}
	}
}
