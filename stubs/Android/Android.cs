// Stand-in for the smaller Android.* namespaces of Mono.Android: Util, Net, Graphics, Animation, Text, Database, Provider, the framework R.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using Android.Animation;

namespace Android
{
	public static class Resource
	{
		public static class Attribute { public const int StatePressed = 16842919; }
		public static class Id { public const int Content = 16908290; }
	}
}

namespace Android.Util
{
	public interface IAttributeSet
	{
		int AttributeCount { get; }
		string GetAttributeName(int index);
		string GetAttributeValue(int index);
		string GetAttributeValue(string namespaceUri, string name);
	}

	public class AttributeSet : Java.Lang.Object, IAttributeSet
	{
		const string AndroidNs = "http://schemas.android.com/apk/res/android", AppNs = "http://schemas.android.com/apk/res-auto";
		readonly List<XAttribute> _attributes;
		readonly XElement _element;
		public AttributeSet(XElement element) => (_element, _attributes) = (element, element.Attributes().Where(a => !a.IsNamespaceDeclaration).ToList());
		public int AttributeCount => _attributes.Count;
		public string GetAttributeName(int index)
		{
			var name = _attributes[index].Name;
			var prefix = name.Namespace == XNamespace.None ? null : _element.GetPrefixOfNamespace(name.Namespace);
			return prefix == null ? name.LocalName : prefix + ":" + name.LocalName;
		}
		public string GetAttributeValue(int index) => _attributes[index].Value;
		public string GetAttributeValue(string namespaceUri, string name) => (string)_element.Attribute(XName.Get(name, namespaceUri ?? ""));
		internal string Android(string name) => GetAttributeValue(AndroidNs, name);
		internal string App(string name) => GetAttributeValue(AppNs, name);
	}

	public class DisplayMetrics : Java.Lang.Object
	{
		/// <summary>
		/// Screen size and density are fixed here, unlike Android, which reports the running
		/// device's display.
		/// </summary>
		public int WidthPixels { get; set; } = 1080;
		public int HeightPixels { get; set; } = 2400;
		public float Density { get; set; } = 2.625f;
		/// <summary>
		/// This equals Density in the stub; on Android the scaled density also includes the user's
		/// font scale.
		/// </summary>
		public float ScaledDensity => Density;
	}

	public static class Log
	{
		/// <summary>
		/// Returns 0 here, unlike Android, which returns the number of bytes written.
		/// </summary>
		public static int Error(string tag, string msg) { Console.Error.WriteLine($"E/{tag}: {msg}"); return 0; }
	}
}

namespace Android.Net
{
	public class Uri : Java.Lang.Object, Android.OS.IParcelable
	{
		readonly string _text;
		Uri(string text) => _text = text;
		public static Uri Empty { get; } = new Uri("");
		public static Uri Parse(string uriString) => new Uri(uriString ?? throw new ArgumentNullException(nameof(uriString)));
		System.Uri Parsed => System.Uri.TryCreate(_text, UriKind.Absolute, out var uri) ? uri : null;
		public string Scheme => _text.Contains(':') ? _text.Substring(0, _text.IndexOf(':')) : null;
		public string Host => Parsed?.Host is string host && host.Length > 0 ? host : null;
		public string Path => Parsed?.AbsolutePath;
		public override string ToString() => _text;
		public override bool Equals(object obj) => obj is Uri other && other._text == _text;
		public override int GetHashCode() => _text.GetHashCode();
	}
}

namespace Android.Graphics
{
	public struct Color
	{
		uint _argb;
		public Color(int argb) => _argb = (uint)argb;
		public byte A { get => (byte)(_argb >> 24); set => _argb = (_argb & 0x00FFFFFF) | ((uint)value << 24); }
		public byte R => (byte)(_argb >> 16);
		public byte G => (byte)(_argb >> 8);
		public byte B => (byte)_argb;
		public int ToArgb() => (int)_argb;
		public static Color Transparent => new Color(0);
		public static Color White => new Color(unchecked((int)0xFFFFFFFF));
		public static Color Black => new Color(unchecked((int)0xFF000000));
		public static Color WhiteSmoke => new Color(unchecked((int)0xFFF5F5F5));
		public static Color ParseColor(string colorString)
		{
			// Only "#RRGGBB" or "#AARRGGBB" is accepted here; Android also accepts color names
			// such as "red", which throw in this stub.
			if (colorString == null || !colorString.StartsWith("#") || (colorString.Length != 7 && colorString.Length != 9)) throw new ArgumentException("Unknown color");
			return new Color(Android.Content.Res.AppResources.ParseColor(colorString));
		}
		public static implicit operator int(Color color) => (int)color._argb;
		public override string ToString() => $"#{_argb:X8}";
	}

	public class Rect : Java.Lang.Object
	{
		public int Left, Top, Right, Bottom;
		public Rect(int left, int top, int right, int bottom) => (Left, Top, Right, Bottom) = (left, top, right, bottom);
	}

	public class PorterDuff : Java.Lang.Object
	{
		public enum Mode { SrcIn = 5 }
	}

	public class Canvas : Java.Lang.Object
	{
		public Canvas(Bitmap bitmap) => Bitmap = bitmap;
		public Bitmap Bitmap { get; }
	}

	public class Bitmap : Java.Lang.Object
	{
		public enum Config { Argb8888 = 5 }
		public enum CompressFormat { Png = 1 }
		Bitmap(int width, int height) => (Width, Height) = (width, height);
		public int Width { get; }
		public int Height { get; }
		public static Bitmap CreateBitmap(int width, int height, Config config) => width > 0 && height > 0 ? new Bitmap(width, height) : throw new ArgumentException("width and height must be > 0");
		public void Recycle() { }

		/// <summary>
		/// Format and quality are ignored, and the stream always gets an image of this size whose
		/// pixel rows are all zero bytes; Android encodes the bitmap's actual pixels in the chosen
		/// format.
		/// </summary>
		public bool Compress(CompressFormat format, int quality, Stream stream)
		{
			var pixels = new MemoryStream();
			using (var zlib = new ZLibStream(pixels, CompressionLevel.Fastest, true))
			{
				var row = new byte[1 + Width * 4];
				for (var y = 0; y < Height; y++) zlib.Write(row, 0, row.Length);
			}
			void Chunk(string type, byte[] data)
			{
				var body = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
				stream.Write(BigEndian(data.Length));
				stream.Write(body);
				stream.Write(BigEndian((int)Crc(body)));
			}
			stream.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
			Chunk("IHDR", BigEndian(Width).Concat(BigEndian(Height)).Concat(new byte[] { 8, 6, 0, 0, 0 }).ToArray());
			Chunk("IDAT", pixels.ToArray());
			Chunk("IEND", new byte[0]);
			return true;
		}

		static byte[] BigEndian(int value) => new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };

		static uint Crc(byte[] data)
		{
			var crc = 0xFFFFFFFFu;
			foreach (var b in data)
			{
				crc ^= b;
				for (var k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
			}
			return ~crc;
		}
	}
}

namespace Android.Graphics.Drawables
{
	public class Drawable : Java.Lang.Object
	{
		public Drawable(string name) { Name = name; var size = (int)(24 * Android.Content.Res.Resources.Instance.DisplayMetrics.Density); Bounds = new Rect(0, 0, size, size); }
		public string Name { get; }
		public int Alpha { get; set; } = 255;
		public Rect Bounds { get; }
		public Color? ColorFilter { get; private set; }
		public void SetColorFilter(Color color, PorterDuff.Mode mode) => ColorFilter = color;
	}
}

namespace Android.Animation
{
	public interface ITimeInterpolator { }
	public interface ITypeEvaluator { }
	public class ArgbEvaluator : Java.Lang.Object, ITypeEvaluator { }

	public abstract class Animator : Java.Lang.Object
	{
		public interface IAnimatorListener
		{
			void OnAnimationStart(Animator animation);
			void OnAnimationEnd(Animator animation);
			void OnAnimationCancel(Animator animation);
			void OnAnimationRepeat(Animator animation);
		}
		public event EventHandler AnimationStart, AnimationEnd;
		/// <summary>
		/// Start here fires AnimationStart, runs every value in order and fires AnimationEnd before
		/// it returns, ignoring Duration; Android animates over time and returns before the
		/// animation ends.
		/// </summary>
		public virtual void Start()
		{
			AnimationStart?.Invoke(this, EventArgs.Empty);
			Run();
			AnimationEnd?.Invoke(this, EventArgs.Empty);
		}
		internal abstract void Run();
	}

	public class ValueAnimator : Animator
	{
		public interface IAnimatorUpdateListener { void OnAnimationUpdate(ValueAnimator animation); }
		public class AnimatorUpdateEventArgs : EventArgs { }
		readonly List<IAnimatorUpdateListener> _listeners = new List<IAnimatorUpdateListener>();
		internal int[] Values;
		public event EventHandler<AnimatorUpdateEventArgs> Update;
		public long Duration { get; private set; } = 300;
		public Java.Lang.Object AnimatedValue { get; private set; }
		public static ValueAnimator OfInt(params int[] values) => new ValueAnimator { Values = values };
		public ValueAnimator SetDuration(long duration) { Duration = duration; return this; }
		public void AddUpdateListener(IAnimatorUpdateListener listener) => _listeners.Add(listener);
		internal override void Run()
		{
			foreach (var value in Values)
			{
				AnimatedValue = new Java.Lang.Integer(value);
				Apply(value);
				foreach (var listener in _listeners.ToList()) listener.OnAnimationUpdate(this);
				Update?.Invoke(this, new AnimatorUpdateEventArgs());
			}
		}
		internal virtual void Apply(int value) { }
	}

	public class ObjectAnimator : ValueAnimator
	{
		Java.Lang.Object _target;
		string _property;
		public static ObjectAnimator OfInt(Java.Lang.Object target, string propertyName, params int[] values) => new ObjectAnimator { _target = target, _property = propertyName, Values = values };
		public void SetEvaluator(ITypeEvaluator evaluator) { }
		internal override void Apply(int value)
		{
			if (_target is Android.Widget.TextView text && _property == "TextColor") text.SetTextColor(new Android.Graphics.Color(value));
			else _target.GetType().GetProperty(_property)?.SetValue(_target, value);
		}
	}

	public class AnimatorSet : Animator
	{
		public class Builder : Java.Lang.Object { }
		readonly List<Animator> _animators = new List<Animator>();
		public Builder Play(Animator animator) { _animators.Add(animator); return new Builder(); }
		internal override void Run() { foreach (var animator in _animators) animator.Start(); }
	}
}

namespace Android.Text
{
	public class TextChangedEventArgs : EventArgs
	{
		public TextChangedEventArgs(IEnumerable<char> text) => Text = text;
		public IEnumerable<char> Text { get; }
	}
}

namespace Android.Text.Method
{
	public interface ITransformationMethod { }
	public class PasswordTransformationMethod : Java.Lang.Object, ITransformationMethod { public static PasswordTransformationMethod Instance { get; } = new PasswordTransformationMethod(); }
	public class HideReturnsTransformationMethod : Java.Lang.Object, ITransformationMethod { public static HideReturnsTransformationMethod Instance { get; } = new HideReturnsTransformationMethod(); }
}

namespace Android.Database
{
	public interface ICursor
	{
		bool MoveToFirst();
		string GetString(int columnIndex);
		int GetColumnIndex(string columnName);
		void Close();
	}
}

namespace Android.Provider { internal static class Ns { } }
