// Replacement of the reporting web service's data: the seed file and what the app sends, kept in the data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using WelvaTroCommon.Model.DataViews;

namespace Backend
{
	public class User { public string Login, Password; }
	public class Item { public int Id, Order; public string DisplayName; public string[] Users; public DateTime? LastModifiedDate; }
	public class Eng : Item { public string Title; }
	public class Board : Item { public int EngagementId; public bool IsLivePreviewEnabled, IsSummaryEnabled; }
	public class Chart : Item
	{
		public int DashboardId, RefreshFrequencyInMinutes;
		public string IconName, Page;
		public bool IsLive, OpenInNewTab;
		public List<TagView> Tags = new();
		public Dictionary<string, decimal> Data = new();
	}

	public class Seed
	{
		public List<User> Users = new();
		public List<Eng> Engagements = new();
		public List<Board> Dashboards = new();
		public List<Chart> Charts = new();
		public List<NotificationMessageView> Alerts = new();
		public MobileSettingsView App = new();

		public Eng E(int id) => Engagements.Find(x => x.Id == id);
		public Board B(int id) => Dashboards.Find(x => x.Id == id);
		public Chart C(int id) => Charts.Find(x => x.Id == id);
		public bool Valid(string login, string password) => login != null && Users.Any(u => u.Login == login && u.Password == password);

		/// <summary>A user sees an item listed for everyone or for them, when they also see its parent.</summary>
		public bool Sees(string user, Item i) => i != null && (i.Users == null || i.Users.Contains(user)) && i switch
		{
			Board b => Sees(user, E(b.EngagementId)),
			Chart c => Sees(user, B(c.DashboardId)),
			_ => true
		};

		public IEnumerable<T> Visible<T>(string user, IEnumerable<T> items) where T : Item =>
			items.Where(x => Sees(user, x)).OrderBy(x => x.Order).ThenBy(x => x.Id);

		int UsersCount(Item i) => Users.Count(u => Sees(u.Login, i));

		public EngagementView View(Eng e, string user) => new()
		{
			Id = e.Id, Title = e.Title, DisplayName = e.DisplayName, UsersCount = UsersCount(e), Order = e.Order, LastModifiedDate = e.LastModifiedDate,
			DashboardsCount = Visible(user, Dashboards.Where(b => b.EngagementId == e.Id)).Count()
		};

		public DashboardView View(Board b, string user, string root) => new()
		{
			Id = b.Id, EngagementId = b.EngagementId, EngagementName = E(b.EngagementId)?.DisplayName, DisplayName = b.DisplayName,
			UsersCount = UsersCount(b), ChartsCount = Visible(user, Charts.Where(c => c.DashboardId == b.Id)).Count(), Order = b.Order, LastModifiedDate = b.LastModifiedDate,
			IsLivePreviewEnabled = b.IsLivePreviewEnabled, IsSummaryEnabled = b.IsSummaryEnabled,
			SummaryLink = b.IsSummaryEnabled ? $"{root}/dashboards/{b.Id}/summary" : null
		};

		public ChartView View(Chart c, string root, bool? useful)
		{
			var b = B(c.DashboardId);
			return new()
			{
				Id = c.Id, EngagementId = b.EngagementId, EngagementName = E(b.EngagementId)?.DisplayName, DashboardId = b.Id, DashboardName = b.DisplayName,
				DisplayName = c.DisplayName, Url = root + (c.Page ?? $"/charts/{c.Id}"), IconName = c.IconName, Order = c.Order, IsLive = c.IsLive,
				RefreshFrequencyInMinutes = c.RefreshFrequencyInMinutes, LastModifiedDate = c.LastModifiedDate, IsUseful = useful, OpenInNewTab = c.OpenInNewTab,
				Tags = c.Tags.Select(t => new TagView { Id = t.Id, DashboardId = b.Id, Name = t.Name }).ToList()
			};
		}
	}

	public class Store
	{
		static readonly JsonSerializerOptions Opts = new() { IncludeFields = true, PropertyNameCaseInsensitive = true, WriteIndented = true };
		readonly string _folder, _seedFile;
		readonly Dictionary<string, JsonNode> _kept = new();
		Seed _seed;
		DateTime _seedTime;

		/// <summary>The seed is the data folder's seed.json when there is one, else the one shipped beside the program.</summary>
		public Store(string folder)
		{
			_folder = folder;
			Directory.CreateDirectory(folder);
			_seedFile = Path.Combine(folder, "seed.json");
			if (!File.Exists(_seedFile))
				_seedFile = Path.Combine(Path.GetDirectoryName(typeof(Store).Assembly.Location), "seed.json");
		}

		/// <summary>The seed, read again whenever its file changes.</summary>
		public Seed S
		{
			get
			{
				lock (this)
				{
					var t = File.GetLastWriteTimeUtc(_seedFile);
					if (_seed == null || t != _seedTime)
					{
						_seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(_seedFile), Opts);
						_seedTime = t;
					}
					return _seed;
				}
			}
		}

		static readonly string[] Lists = { "bug-reports", "contact-messages" };

		/// <summary>Runs an action on a kept document (a list, or an object by user), saving it to the data folder when it changes it.</summary>
		public T Kept<T>(string name, Func<JsonNode, T> act, bool change = false)
		{
			lock (this)
			{
				var path = Path.Combine(_folder, name + ".json");
				if (!_kept.TryGetValue(name, out var node))
					_kept[name] = node = File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path)) : Lists.Contains(name) ? new JsonArray() : new JsonObject();
				var r = act(node);
				if (change)
					File.WriteAllText(path, node.ToJsonString(Opts));
				return r;
			}
		}

		public bool? Rating(string user, int chartId) => Kept("ratings", n => n[user]?[chartId.ToString()]?.GetValue<bool>());
	}
}
