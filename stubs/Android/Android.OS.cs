// Stand-in for Android.OS of Mono.Android: bundles, build values, power, process, debugger.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.OS
{
	public interface IBinder { }
	public interface IParcelable { }

	public class Bundle : Java.Lang.Object
	{
		internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();
		public Bundle() { }
		public Bundle(Bundle other) { foreach (var pair in other.Values) Values[pair.Key] = pair.Value; }
		public ICollection<string> KeySet() => Values.Keys.ToList();
		public bool ContainsKey(string key) => Values.ContainsKey(key);
		public Java.Lang.Object Get(string key) => Values.TryGetValue(key, out var value) ? value as Java.Lang.Object ?? (value == null ? null : new Java.Lang.Boxed(value)) : null;
		public void PutString(string key, string value) => Values[key] = value;
		public string GetString(string key) => Values.TryGetValue(key, out var value) ? value as string : null;
		public void Remove(string key) => Values.Remove(key);
		public override string ToString() => "{" + string.Join(", ", Values.Select(p => p.Key + "=" + (p.Value is string[] a ? "[" + string.Join(", ", a) + "]" : p.Value))) + "}";
	}

	public enum BuildVersionCodes { O = 26, UpsideDownCake = 34 }

	/// <summary>
	/// Manufacturer, model and SDK level are fixed in this stub, while Android reports those of the
	/// device.
	/// </summary>
	public static class Build
	{
		public static string Manufacturer => "Google";
		public static string Model => "Pixel 7";
		public static class VERSION
		{
			public static BuildVersionCodes SdkInt => BuildVersionCodes.UpsideDownCake;
			public static string Sdk => ((int)SdkInt).ToString();
		}
	}

	public class PowerManager : Java.Lang.Object
	{
		/// <summary>
		/// This stub always reports false, whereas Android reports the device's battery saver
		/// state.
		/// </summary>
		public bool IsPowerSaveMode => false;
	}

	public static class Process
	{
		public static int MyPid() => Environment.ProcessId;
		public static void KillProcess(int pid) { if (pid == MyPid()) Stubs.Phone.KillProcess?.Invoke(); }
	}

	public static class Debug
	{
		public static bool IsDebuggerConnected => System.Diagnostics.Debugger.IsAttached;
	}
}
