// Stand-in for the Java.*, Org.Json and Android.Runtime parts of Mono.Android: Java objects, files, exceptions.
using System;
using System.Text;
using Android.Runtime;

namespace Android.Runtime
{
	public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }
	[AttributeUsage(AttributeTargets.All)] public sealed class GeneratedEnumAttribute : Attribute { }
	[AttributeUsage(AttributeTargets.All)] public sealed class PreserveAttribute : Attribute { public bool AllMembers { get; set; } }
}

namespace Java.Lang
{
	public class Object
	{
		public Object() { }
		public Object(IntPtr handle, JniHandleOwnership transfer) { }
		public static explicit operator int(Object value) => ((Integer)value).IntValue();
	}

	internal sealed class Boxed : Object
	{
		public readonly object Value;
		public Boxed(object value) => Value = value;
		public override string ToString() => Value?.ToString();
	}

	public class Integer : Object
	{
		readonly int _value;
		public Integer(int value) => _value = value;
		public int IntValue() => _value;
		public override string ToString() => _value.ToString();
	}

	public static class Math { public static int Round(float value) => (int)System.Math.Floor(value + 0.5f); }

	public static class JavaSystem
	{
		public static string Getenv(string name) => Stubs.Phone.Environment.TryGetValue(name, out var value) ? value : null;
	}

	public class Throwable : System.Exception { public Throwable() { } public Throwable(string message) : base(message) { } }
	public class Exception : Throwable { public Exception() { } public Exception(string message) : base(message) { } }
}

namespace Java.IO
{
	public class IOException : Java.Lang.Exception { public IOException(string message) : base(message) { } }
	public class FileNotFoundException : IOException { public FileNotFoundException(string message) : base(message) { } }

	public class File : Java.Lang.Object
	{
		public File(string pathname) => AbsolutePath = System.IO.Path.GetFullPath(pathname);
		public File(string parent, string child) : this(System.IO.Path.Combine(parent ?? "/", child)) { }
		public File(File parent, string child) : this(parent.AbsolutePath, child) { }
		public string AbsolutePath { get; }
		public bool Exists() => System.IO.File.Exists(AbsolutePath) || System.IO.Directory.Exists(AbsolutePath);
		public bool Mkdirs() => !Exists() && System.IO.Directory.CreateDirectory(AbsolutePath).Exists;
		public override string ToString() => AbsolutePath;
	}
}

namespace Java.Interop
{
	[AttributeUsage(AttributeTargets.Method)] public sealed class ExportAttribute : Attribute { }
}

namespace Java.Util { internal static class Ns { } }

namespace Org.Json
{
	public class JSONObject : Java.Lang.Object
	{
		public static string Quote(string data)
		{
			var text = new StringBuilder("\"");
			char last = '\0';
			foreach (var c in data ?? "")
			{
				switch (c)
				{
					case '"': case '\\': text.Append('\\').Append(c); break;
					case '/': text.Append(last == '<' ? "\\/" : "/"); break;
					case '\t': text.Append("\\t"); break;
					case '\b': text.Append("\\b"); break;
					case '\n': text.Append("\\n"); break;
					case '\r': text.Append("\\r"); break;
					case '\f': text.Append("\\f"); break;
					default: text.Append(c <= '\u001f' ? $"\\u{(int)c:x4}" : c.ToString()); break;
				}
				last = c;
			}
			return text.Append('"').ToString();
		}
	}
}
