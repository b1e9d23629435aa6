// Replacement of the MvvmCross binding engine on Android: binding contexts, fluent binding sets, local:MvxBind read while layouts inflate, default target bindings.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Bindings.Target;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Converters;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Plugin.Visibility;

namespace MvvmCross.Binding
{
	/// <summary>
	/// Turns binding text from local:MvxBind attributes, or from fluent binding sets, into
	/// MvxBindingDescription values. Each description becomes an MvxFullBinding, which pairs an
	/// MvxSourcePath with a target binding taken from the registry, or else from a writable
	/// property or an event of that name. The source path walks a dotted path from the data context
	/// and re-subscribes to PropertyChanged along it when a watched link changes; target updates
	/// are posted through Stubs.Phone.RunOnUi. A binding context pushes each new DataContext to its
	/// bindings. While MvxAndroidBindingContext inflates, it sits in a thread-static slot, so the
	/// ViewCreated handler knows which context receives the parsed bindings.
	/// </summary>
	internal sealed class MvxBindingDescription
	{
		public object Target;
		public string TargetName, SourcePath;
		public MvxBindingMode Mode;
		public IMvxValueConverter Converter;
		public object ConverterParameter, FallbackValue;
		public bool HasFallback;
	}

	/// <summary>Follows a dotted property path from a root, listening to PropertyChanged on every object along it.</summary>
	internal sealed class MvxSourcePath : IDisposable
	{
		private readonly string[] _steps;
		private readonly Action _changed;
		private readonly List<(INotifyPropertyChanged Source, string Name)> _observed = new List<(INotifyPropertyChanged, string)>();
		private object _root;

		public MvxSourcePath(string path, Action changed)
		{
			path = path?.Trim() ?? "";
			_steps = path.Length == 0 || path == "." ? new string[0] : path.Split('.').Select(s => s.Trim()).ToArray();
			_changed = changed;
		}

		public object Root
		{
			set
			{
				_root = value;
				Observe();
			}
		}

		public object Value => Walk(_steps.Length);

		public Type LeafType => _steps.Length == 0 ? null : Walk(_steps.Length - 1) is { } parent ? MvxBindingEngine.FindProperty(parent.GetType(), _steps[^1])?.PropertyType : null;

		public void SetValue(object value)
		{
			if (_steps.Length == 0 || Walk(_steps.Length - 1) is not { } parent)
				return;
			var property = MvxBindingEngine.FindProperty(parent.GetType(), _steps[^1]);
			if (property?.CanWrite == true)
				property.SetValue(parent, MvxBindingEngine.ConvertTo(value, property.PropertyType));
		}

		private object Walk(int steps)
		{
			var current = _root;
			for (var i = 0; i < steps && current != null; i++)
			{
				var property = MvxBindingEngine.FindProperty(current.GetType(), _steps[i]);
				if (property == null)
					Trace.TraceWarning($"MvxBind: {current.GetType().Name} has no property {_steps[i]}");
				current = property?.GetValue(current);
			}
			return current;
		}

		private void Observe()
		{
			lock (_observed)
			{
				Unobserve();
				if (_changed == null)
					return;
				var current = _root;
				for (var i = 0; i < _steps.Length && current != null; i++)
				{
					if (current is INotifyPropertyChanged source)
					{
						source.PropertyChanged += OnPropertyChanged;
						_observed.Add((source, _steps[i]));
					}
					current = MvxBindingEngine.FindProperty(current.GetType(), _steps[i])?.GetValue(current);
				}
			}
		}

		private void Unobserve()
		{
			foreach (var (source, _) in _observed)
				source.PropertyChanged -= OnPropertyChanged;
			_observed.Clear();
		}

		private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			lock (_observed)
				if (!_observed.Any(o => o.Source == sender && (string.IsNullOrEmpty(e.PropertyName) || o.Name == e.PropertyName)))
					return;
			Observe();
			_changed();
		}

		public void Dispose()
		{
			lock (_observed)
				Unobserve();
		}
	}

	/// <summary>One binding: source to target on the UI thread (converted), and target to source for two-way modes.</summary>
	internal sealed class MvxFullBinding : IDisposable
	{
		private readonly MvxBindingDescription _description;
		private readonly IMvxTargetBinding _target;
		private readonly MvxSourcePath _source;
		private readonly MvxBindingMode _mode;
		private bool _settingTarget, _disposed;

		public MvxFullBinding(MvxBindingDescription description)
		{
			_description = description;
			_target = MvxBindingEngine.CreateTargetBinding(description.Target, description.TargetName);
			_mode = description.Mode != MvxBindingMode.Default ? description.Mode : _target?.DefaultMode ?? MvxBindingMode.OneWay;
			if (_mode == MvxBindingMode.Default)
				_mode = MvxBindingMode.OneWay;
			_source = new MvxSourcePath(description.SourcePath, _mode == MvxBindingMode.OneWay || _mode == MvxBindingMode.TwoWay ? UpdateTarget : null);
			if (_target != null && (_mode == MvxBindingMode.TwoWay || _mode == MvxBindingMode.OneWayToSource))
			{
				_target.SubscribeToEvents();
				_target.ValueChanged += OnTargetChanged;
			}
		}

		public object DataContext
		{
			set
			{
				_source.Root = value;
				if (_mode != MvxBindingMode.OneWayToSource)
					UpdateTarget();
			}
		}

		private void UpdateTarget()
		{
			if (_target != null)
				Stubs.Phone.RunOnUi(() =>
				{
					if (_disposed)
						return;
					try
					{
						var value = _source.Value;
						if (_description.Converter != null)
							value = _description.Converter.Convert(value, _target.TargetValueType, _description.ConverterParameter, CultureInfo.CurrentUICulture);
						if (value == MvxBindingConstant.UnsetValue)
						{
							if (!_description.HasFallback)
								return;
							value = _description.FallbackValue;
						}
						_settingTarget = true;
						_target.SetValue(MvxBindingEngine.ConvertTo(value, _target.TargetValueType));
					}
					catch (Exception e)
					{
						Trace.TraceError($"MvxBind: {_description.TargetName} {_description.SourcePath} on {_description.Target.GetType().Name} failed: {e}");
					}
					finally
					{
						_settingTarget = false;
					}
				});
		}

		private void OnTargetChanged(object sender, MvxTargetChangedEventArgs e)
		{
			if (_settingTarget || _disposed)
				return;
			try
			{
				var value = e.Value;
				if (_description.Converter != null)
					value = _description.Converter.ConvertBack(value, _source.LeafType ?? typeof(object), _description.ConverterParameter, CultureInfo.CurrentUICulture);
				if (value != MvxBindingConstant.UnsetValue)
					_source.SetValue(value);
			}
			catch (Exception ex)
			{
				Trace.TraceError($"MvxBind: {_description.SourcePath} from {_description.TargetName} failed: {ex}");
			}
		}

		public void Dispose()
		{
			_disposed = true;
			_source.Dispose();
			if (_target == null)
				return;
			_target.ValueChanged -= OnTargetChanged;
			_target.Dispose();
		}
	}

	/// <summary>Binds a target property by reflection; two-way when the target has a NameChanged/NameChange event.</summary>
	internal sealed class MvxPropertyTargetBinding : MvxTargetBinding
	{
		private readonly PropertyInfo _property;
		private readonly EventInfo _changed;
		private Delegate _handler;

		public MvxPropertyTargetBinding(object target, PropertyInfo property) : base(target)
		{
			_property = property;
			_changed = target.GetType().GetEvent(property.Name + "Changed") ?? target.GetType().GetEvent(property.Name + "Change");
		}

		public override Type TargetValueType => _property.PropertyType;

		public override MvxBindingMode DefaultMode => _changed != null ? MvxBindingMode.TwoWay : MvxBindingMode.OneWay;

		public override void SetValue(object value) => _property.SetValue(Target, MvxBindingEngine.ConvertTo(value, _property.PropertyType));

		public override void SubscribeToEvents()
		{
			if (_changed == null || _handler != null)
				return;
			_handler = MvxBindingEngine.Handler(_changed, this, nameof(OnChanged));
			_changed.AddEventHandler(Target, _handler);
		}

		private void OnChanged(object sender, EventArgs e) => FireValueChanged(_property.GetValue(Target));

		protected override void Dispose(bool isDisposing)
		{
			if (_handler != null)
				_changed.RemoveEventHandler(Target, _handler);
			_handler = null;
		}
	}

	/// <summary>Binds an ICommand to a target event: the event executes the command when it can execute.</summary>
	internal sealed class MvxEventCommandTargetBinding : MvxTargetBinding
	{
		private readonly EventInfo _event;
		private readonly Delegate _handler;
		private ICommand _command;

		public MvxEventCommandTargetBinding(object target, EventInfo eventInfo) : base(target)
		{
			_event = eventInfo;
			_handler = MvxBindingEngine.Handler(eventInfo, this, nameof(OnEvent));
			_event.AddEventHandler(target, _handler);
		}

		public override Type TargetValueType => typeof(ICommand);

		public override void SetValue(object value) => _command = value as ICommand;

		private void OnEvent(object sender, EventArgs e)
		{
			if (_command?.CanExecute(null) == true)
				_command.Execute(null);
		}

		protected override void Dispose(bool isDisposing) => _event.RemoveEventHandler(Target, _handler);
	}

	internal static class MvxBindingEngine
	{
		private const string AppNamespace = "http://schemas.android.com/apk/res-auto";
		private static readonly (Type Type, string Name)[] DefaultNames =
			{ (typeof(CompoundButton), "Checked"), (typeof(Button), "Click"), (typeof(TextView), "Text"), (typeof(MvxRecyclerView), "ItemsSource") };
		private static readonly Regex Function = new Regex(@"^(\w+)\s*\((.*)\)$", RegexOptions.Singleline);

		/// <summary>Called for every inflated view: its local:MvxBind becomes bindings in the binding context that is inflating.</summary>
		public static void OnViewCreated(View view, IAttributeSet attrs)
		{
			var context = MvxAndroidBindingContext.Current;
			if (context == null || attrs == null)
				return;
			for (var i = 0; i < attrs.AttributeCount; i++)
			{
				var name = attrs.GetAttributeName(i);
				if (name == "MvxBind" || name.EndsWith(":MvxBind"))
					foreach (var description in Parse(view, attrs.GetAttributeValue(i)))
						context.Add(new MvxFullBinding(description));
			}
		}

		/// <summary>"Target Path, Mode=TwoWay, Converter=Name, ConverterParameter=x, FallbackValue=y; Target2 Converter(Path, param)".</summary>
		public static IEnumerable<MvxBindingDescription> Parse(object target, string text)
		{
			foreach (var spec in Split(text, ';').Select(s => s.Trim()).Where(s => s.Length > 0))
			{
				var space = spec.IndexOfAny(new[] { ' ', '\t', '\r', '\n' });
				var description = new MvxBindingDescription { Target = target, TargetName = space < 0 ? spec : spec.Substring(0, space), SourcePath = "" };
				var parts = Split(space < 0 ? "" : spec.Substring(space + 1), ',').Select(p => p.Trim()).ToList();
				for (var i = 0; i < parts.Count; i++)
				{
					var part = parts[i];
					var equals = part.IndexOf('=');
					if (i == 0 && (equals < 0 || part.IndexOf('(') is var open && open >= 0 && open < equals))
					{
						var function = Function.Match(part);
						if (!function.Success)
						{
							description.SourcePath = part;
							continue;
						}
						description.Converter = Converter(function.Groups[1].Value);
						var arguments = Split(function.Groups[2].Value, ',');
						description.SourcePath = arguments[0].Trim();
						if (arguments.Count > 1)
							description.ConverterParameter = Unquote(arguments[1]);
						continue;
					}
					var key = equals < 0 ? part : part.Substring(0, equals).Trim();
					var value = equals < 0 ? "" : part.Substring(equals + 1).Trim();
					switch (key)
					{
						case "Mode":
							description.Mode = Enum.Parse<MvxBindingMode>(value, true);
							break;
						case "Converter":
							description.Converter = Converter(value);
							break;
						case "ConverterParameter":
							description.ConverterParameter = Unquote(value);
							break;
						case "FallbackValue":
							description.FallbackValue = Unquote(value);
							description.HasFallback = true;
							break;
						default:
							Trace.TraceWarning($"MvxBind: unknown '{key}' in '{spec}'");
							break;
					}
				}
				yield return description;
			}
		}

		private static List<string> Split(string text, char separator)
		{
			var parts = new List<string>();
			int depth = 0, start = 0;
			char quote = '\0';
			for (var i = 0; i < text.Length; i++)
			{
				var c = text[i];
				if (quote != '\0')
					quote = c == quote ? '\0' : quote;
				else if (c == '\'' || c == '"')
					quote = c;
				else if (c == '(')
					depth++;
				else if (c == ')')
					depth--;
				else if (c == separator && depth == 0)
				{
					parts.Add(text.Substring(start, i - start));
					start = i + 1;
				}
			}
			parts.Add(text.Substring(start));
			return parts;
		}

		private static string Unquote(string text)
		{
			text = text.Trim();
			return text.Length >= 2 && (text[0] == '\'' || text[0] == '"') && text[^1] == text[0] ? text.Substring(1, text.Length - 2) : text;
		}

		private static IMvxValueConverter Converter(string name)
		{
			var converter = Mvx.IoCProvider.TryResolve<IMvxValueConverterLookup>(out var lookup) ? lookup.Find(name) : null;
			if (converter == null)
				Trace.TraceWarning($"MvxBind: no value converter named {name}");
			return converter;
		}

		/// <summary>From the registry (most derived view type first), else a property or an event of that name.</summary>
		public static IMvxTargetBinding CreateTargetBinding(object target, string name)
		{
			if (target == null)
			{
				Trace.TraceWarning($"MvxBind: null target for {name}");
				return null;
			}
			if (Mvx.IoCProvider.TryResolve<IMvxTargetBindingFactoryRegistry>(out var registry) && registry.TryCreateBinding(target, name, out var binding))
				return binding;
			if (FindProperty(target.GetType(), name) is { CanWrite: true } property)
				return new MvxPropertyTargetBinding(target, property);
			if (target.GetType().GetEvent(name) is { } eventInfo)
				return new MvxEventCommandTargetBinding(target, eventInfo);
			Trace.TraceWarning($"MvxBind: {target.GetType().Name} has no target {name}");
			return null;
		}

		public static string DefaultTargetName(object target)
			=> target == null ? null : DefaultNames.FirstOrDefault(d => d.Type.IsInstanceOfType(target)).Name
				?? throw new InvalidOperationException("No default binding target for " + target.GetType().Name);

		/// <summary>The most derived public instance property of that name (so a `new` property hides its base).</summary>
		public static PropertyInfo FindProperty(Type type, string name)
		{
			for (var t = type; t != null; t = t.BaseType)
				if (t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly) is { } property && property.GetIndexParameters().Length == 0)
					return property;
			return type.GetInterfaces().Select(i => i.GetProperty(name)).FirstOrDefault(p => p != null);
		}

		public static object ConvertTo(object value, Type type)
		{
			if (value == null || value == MvxBindingConstant.UnsetValue)
				return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
			if (type.IsInstanceOfType(value))
				return value;
			if (type == typeof(string))
				return value.ToString();
			var underlying = Nullable.GetUnderlyingType(type) ?? type;
			try
			{
				return underlying.IsEnum ? value is string s ? Enum.Parse(underlying, s, true) : Enum.ToObject(underlying, value)
					: System.Convert.ChangeType(value, underlying, CultureInfo.InvariantCulture);
			}
			catch (Exception)
			{
				return value;
			}
		}

		public static string PathOf(LambdaExpression expression)
		{
			var parts = new List<string>();
			var body = expression.Body;
			while (true)
			{
				while (body is UnaryExpression unary && (unary.NodeType == ExpressionType.Convert || unary.NodeType == ExpressionType.ConvertChecked))
					body = unary.Operand;
				if (body is not MemberExpression member)
					break;
				parts.Insert(0, member.Member.Name);
				body = member.Expression;
			}
			return body is ParameterExpression ? string.Join(".", parts) : throw new ArgumentException("Not a property path: " + expression);
		}

		public static Delegate Handler(EventInfo eventInfo, object target, string method)
			=> Delegate.CreateDelegate(eventInfo.EventHandlerType, target, target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance));

		/// <summary>A layout id from "@layout/name" (the app's generated Resource class).</summary>
		public static int LayoutId(IAttributeSet attrs, string name)
		{
			var value = attrs?.GetAttributeValue(AppNamespace, name);
			if (value == null || !value.StartsWith("@layout/"))
				return 0;
			var layout = MvvmCross.Platforms.Android.MvxAssemblies.Types().FirstOrDefault(t => t.Name == "Resource" && t.GetNestedType("Layout") != null)?.GetNestedType("Layout");
			return layout?.GetField(value.Substring(8)) is { } field ? (int)field.GetValue(null) : throw new ArgumentException("No layout " + value);
		}
	}
}

namespace MvvmCross.Binding.BindingContext
{
	public interface IMvxBindingContext
	{
		object DataContext { get; set; }
		void ClearAllBindings();
	}

	public interface IMvxBindingContextOwner
	{
		IMvxBindingContext BindingContext { get; set; }
	}

	/// <summary>Holds the bindings made in it; a new DataContext rebinds them all.</summary>
	public class MvxBindingContext : IMvxBindingContext
	{
		private readonly List<MvxFullBinding> _bindings = new List<MvxFullBinding>();
		private object _dataContext;

		public object DataContext
		{
			get => _dataContext;
			set
			{
				_dataContext = value;
				foreach (var binding in Bindings())
					binding.DataContext = value;
			}
		}

		internal void Add(MvxFullBinding binding)
		{
			lock (_bindings)
				_bindings.Add(binding);
			binding.DataContext = _dataContext;
		}

		public void ClearAllBindings()
		{
			foreach (var binding in Bindings())
				binding.Dispose();
			lock (_bindings)
				_bindings.Clear();
		}

		private MvxFullBinding[] Bindings()
		{
			lock (_bindings)
				return _bindings.ToArray();
		}
	}

	public static class MvxBindingContextOwnerExtensions
	{
		public static MvxFluentBindingDescriptionSet<TTarget, TSource> CreateBindingSet<TTarget, TSource>(this TTarget self)
			where TTarget : class, IMvxBindingContextOwner
			=> new MvxFluentBindingDescriptionSet<TTarget, TSource>(self);
	}

	public class MvxFluentBindingDescriptionSet<TOwningTarget, TSource> where TOwningTarget : class, IMvxBindingContextOwner
	{
		private readonly TOwningTarget _owner;
		private readonly List<MvxBindingDescription> _descriptions = new List<MvxBindingDescription>();

		internal MvxFluentBindingDescriptionSet(TOwningTarget owner) => _owner = owner;

		public MvxFluentBindingDescription<TChildTarget, TSource> Bind<TChildTarget>(TChildTarget childTarget) where TChildTarget : class
		{
			var description = new MvxFluentBindingDescription<TChildTarget, TSource>(childTarget);
			_descriptions.Add(description.Description);
			return description;
		}

		/// <summary>Binds them in the owner's binding context; each target gets its current value at once.</summary>
		public void Apply()
		{
			foreach (var description in _descriptions)
			{
				description.TargetName ??= MvxBindingEngine.DefaultTargetName(description.Target);
				((MvxBindingContext)_owner.BindingContext).Add(new MvxFullBinding(description));
			}
			_descriptions.Clear();
		}
	}

	public class MvxFluentBindingDescription<TTarget, TSource> where TTarget : class
	{
		internal readonly MvxBindingDescription Description;

		internal MvxFluentBindingDescription(TTarget target) => Description = new MvxBindingDescription { Target = target };

		public MvxFluentBindingDescription<TTarget, TSource> For(Expression<Func<TTarget, object>> targetProperty)
		{
			Description.TargetName = MvxBindingEngine.PathOf(targetProperty);
			return this;
		}

		public MvxFluentBindingDescription<TTarget, TSource> To(string sourcePath)
		{
			Description.SourcePath = sourcePath;
			return this;
		}

		public MvxFluentBindingDescription<TTarget, TSource> To(Expression<Func<TSource, object>> sourceProperty) => To(MvxBindingEngine.PathOf(sourceProperty));

		public MvxFluentBindingDescription<TTarget, TSource> WithConversion<TValueConverter>() where TValueConverter : IMvxValueConverter, new()
		{
			Description.Converter = new TValueConverter();
			return this;
		}
	}
}

namespace MvvmCross.Platforms.Android.Binding.BindingContext
{
	public interface IMvxLayoutInflaterHolder
	{
		LayoutInflater LayoutInflater { get; }
	}

	public interface IMvxAndroidBindingContext : IMvxBindingContext
	{
		IMvxLayoutInflaterHolder LayoutInflaterHolder { get; }
		View BindingInflate(int resourceId, ViewGroup viewGroup, bool attachToRoot = true);
	}

	/// <summary>Layouts inflated through it get their local:MvxBind bindings (nested inflations too) with its DataContext as source.</summary>
	public class MvxAndroidBindingContext : MvxBindingContext, IMvxAndroidBindingContext
	{
		[ThreadStatic]
		private static MvxAndroidBindingContext _current;
		private readonly Context _context;

		static MvxAndroidBindingContext() => LayoutInflater.ViewCreated += MvxBindingEngine.OnViewCreated;

		public MvxAndroidBindingContext(Context droidContext, IMvxLayoutInflaterHolder layoutInflaterHolder)
		{
			_context = droidContext;
			LayoutInflaterHolder = layoutInflaterHolder;
		}

		internal static MvxAndroidBindingContext Current => _current;

		public IMvxLayoutInflaterHolder LayoutInflaterHolder { get; }

		public View BindingInflate(int resourceId, ViewGroup viewGroup, bool attachToRoot = true)
		{
			View view = null;
			Inflating(() => view = LayoutInflater.From(_context).Inflate(resourceId, viewGroup, attachToRoot));
			return view;
		}

		internal void Inflating(Action inflate)
		{
			var outer = _current;
			_current = this;
			try
			{
				inflate();
			}
			finally
			{
				_current = outer;
			}
		}
	}
}

namespace MvvmCross.Platforms.Android.Binding.Target
{
	public abstract class MvxAndroidTargetBinding<TTarget, TValue> : MvxConvertingTargetBinding<TTarget, TValue> where TTarget : class
	{
		protected MvxAndroidTargetBinding(TTarget target) : base(target) { }
	}

	internal sealed class MvxTextViewTextTargetBinding : MvxAndroidTargetBinding<TextView, string>
	{
		public MvxTextViewTextTargetBinding(TextView target) : base(target) { }

		public override MvxBindingMode DefaultMode => Target is EditText ? MvxBindingMode.TwoWay : MvxBindingMode.OneWay;

		protected override void SetValueImpl(TextView target, string value)
		{
			if (target.Text != (value ?? ""))
				target.Text = value;
		}

		public override void SubscribeToEvents() => Target.AfterTextChanged += OnAfterTextChanged;

		private void OnAfterTextChanged(object sender, EventArgs e) => FireValueChanged(Target.Text);

		protected override void Dispose(bool isDisposing) => Target.AfterTextChanged -= OnAfterTextChanged;
	}

	/// <summary>A click executes the command when it can execute; Enabled follows CanExecute.</summary>
	internal sealed class MvxViewClickBinding : MvxAndroidTargetBinding<View, ICommand>
	{
		private ICommand _command;

		public MvxViewClickBinding(View target) : base(target) => target.Click += OnClick;

		protected override void SetValueImpl(View target, ICommand value)
		{
			if (_command != null)
				_command.CanExecuteChanged -= OnCanExecuteChanged;
			_command = value;
			if (_command == null)
				return;
			_command.CanExecuteChanged += OnCanExecuteChanged;
			target.Enabled = _command.CanExecute(null);
		}

		private void OnCanExecuteChanged(object sender, EventArgs e) => Stubs.Phone.RunOnUi(() => Target.Enabled = _command?.CanExecute(null) ?? Target.Enabled);

		private void OnClick(object sender, EventArgs e)
		{
			if (_command?.CanExecute(null) == true)
				_command.Execute(null);
		}

		protected override void Dispose(bool isDisposing)
		{
			Target.Click -= OnClick;
			if (_command != null)
				_command.CanExecuteChanged -= OnCanExecuteChanged;
		}
	}

	/// <summary>ViewStates or MvxVisibility as they are; other values visible when true-ish (as MvxVisibilityValueConverter); Hidden inverts.</summary>
	internal sealed class MvxViewVisibilityBinding : MvxAndroidTargetBinding<View, object>
	{
		private static readonly MvxVisibilityValueConverter Converter = new MvxVisibilityValueConverter();
		private readonly bool _inverted;

		public MvxViewVisibilityBinding(View target, bool inverted) : base(target) => _inverted = inverted;

		protected override void SetValueImpl(View target, object value)
		{
			if (value is not ViewStates && value is not MvxVisibility)
				value = Converter.Convert(value, typeof(ViewStates), null, CultureInfo.InvariantCulture);
			var states = value is MvxVisibility visibility ? (ViewStates)new MvxAndroidVisibility().ToNative(visibility) : (ViewStates)value;
			target.Visibility = !_inverted ? states : states == ViewStates.Visible ? ViewStates.Gone : ViewStates.Visible;
		}
	}
}

namespace MvvmCross.Platforms.Android.Binding.Views
{
	internal static class Ns { }
}
