// Stand-in for Xamarin.Essentials: preferences and secure storage in files in the device's data folder, device and app info, the main thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using Stubs;

namespace Xamarin.Essentials
{
	public enum AppTheme { Unspecified, Light, Dark }
	public enum DeviceIdiom { Phone, Tablet }
	public enum DevicePlatform { Android, iOS }

	public static class AppInfo
	{
		/// <summary>
		/// Fixed but settable here; Xamarin.Essentials reads the version from the installed
		/// package.
		/// </summary>
		public static string VersionString { get; set; } = "1.0.0";
		public static AppTheme RequestedTheme { get; set; } = AppTheme.Light;
	}

	public static class DeviceInfo
	{
		public static DeviceIdiom Idiom { get; set; } = DeviceIdiom.Phone;
		public static DevicePlatform Platform => DevicePlatform.Android;
		public static string VersionString { get; set; } = "13";
	}

	public static class MainThread
	{
		public static void BeginInvokeOnMainThread(Action action) => Phone.RunOnUi(action);
	}

	public static class Platform
	{
		// Nothing to attach: the stand-ins read the device through Stubs.Phone.
		public static void Init(Android.App.Activity activity, Android.OS.Bundle bundle) { }
	}

	public static class Preferences
	{
		/// <summary>
		/// A JSON file takes the place of Android shared preferences, so booleans are kept as text.
		/// </summary>
		static readonly FileStore Store = new FileStore("preferences.json");

		public static string Get(string key, string defaultValue) => Store.Get(key) ?? defaultValue;
		public static bool Get(string key, bool defaultValue) => bool.TryParse(Store.Get(key), out var value) ? value : defaultValue;
		public static void Set(string key, string value) => Store.Set(key, value);
		public static void Set(string key, bool value) => Store.Set(key, value.ToString());
		public static void Remove(string key) => Store.Set(key, null);
	}

	public static class SecureStorage
	{
		/// <summary>
		/// Values are kept in a plain JSON file; Xamarin.Essentials encrypts them with a key from
		/// the Android keystore.
		/// </summary>
		static readonly FileStore Store = new FileStore("securestorage.json");

		public static Task<string> GetAsync(string key) => Task.FromResult(Store.Get(key));
		public static Task SetAsync(string key, string value) { Store.Set(key, value ?? throw new ArgumentNullException(nameof(value))); return Task.CompletedTask; }
		public static bool Remove(string key) => Store.Set(key, null);
		public static void RemoveAll() => Store.Clear();
	}

	/// <summary>Keys and values in a JSON file in Phone.DataDir, read and written on every call.</summary>
	class FileStore
	{
		readonly string _name;
		public FileStore(string name) { _name = name; }

		string FilePath => Path.Combine(Phone.DataDir, _name);

		Dictionary<string, string> Load() => File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();

		public string Get(string key)
		{
			lock (this)
				return Load().TryGetValue(key, out var value) ? value : null;
		}

		/// <summary>A null value removes the key; returns whether the key was there.</summary>
		public bool Set(string key, string value)
		{
			lock (this)
			{
				var values = Load();
				var had = values.Remove(key);
				if (value != null)
					values[key] = value;
				Directory.CreateDirectory(Phone.DataDir);
				File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
				return had;
			}
		}

		public void Clear()
		{
			lock (this)
				File.Delete(FilePath);
		}
	}
}
