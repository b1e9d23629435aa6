// Replacement of MvvmCross value converters, target-binding contracts and their registries.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Reflection;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;

namespace MvvmCross.Binding
{
	public enum MvxBindingMode
	{
		Default,
		TwoWay,
		OneWay,
		OneTime,
		OneWayToSource
	}

	public static class MvxBindingConstant
	{
		public static readonly object UnsetValue = new object();
	}
}

namespace MvvmCross.Converters
{
	public interface IMvxValueConverter
	{
		object Convert(object value, Type targetType, object parameter, CultureInfo culture);
		object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
	}

	/// <summary>A failed conversion gives MvxBindingConstant.UnsetValue.</summary>
	public abstract class MvxValueConverter<TFrom, TTo> : IMvxValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
			=> Guard(() => Convert((TFrom)value, targetType, parameter, culture));

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
			=> Guard(() => ConvertBack((TTo)value, targetType, parameter, culture));

		private static object Guard(Func<object> convert)
		{
			try
			{
				return convert();
			}
			catch (Exception)
			{
				return MvxBindingConstant.UnsetValue;
			}
		}

		protected virtual TTo Convert(TFrom value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();

		protected virtual TFrom ConvertBack(TTo value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
	}

	public interface IMvxValueConverterRegistry
	{
		void AddOrOverwrite(string name, IMvxValueConverter converter);
	}

	public interface IMvxValueConverterLookup
	{
		IMvxValueConverter Find(string converterName);
	}

	public class MvxValueConverterRegistry : IMvxValueConverterRegistry, IMvxValueConverterLookup
	{
		private readonly ConcurrentDictionary<string, IMvxValueConverter> _converters = new ConcurrentDictionary<string, IMvxValueConverter>();

		public void AddOrOverwrite(string name, IMvxValueConverter converter) => _converters[name] = converter;

		public IMvxValueConverter Find(string converterName) => _converters.TryGetValue(converterName, out var c) ? c : null;

		/// <summary>Adds the assembly's public converters, named without "Mvx" and "ValueConverter"/"Converter".</summary>
		public static void Fill(IMvxValueConverterRegistry registry, Assembly assembly)
		{
			Type[] types;
			try
			{
				types = assembly.GetExportedTypes();
			}
			catch (ReflectionTypeLoadException e)
			{
				types = e.Types.Where(t => t != null).ToArray();
			}
			foreach (var type in types.Where(t => !t.IsAbstract && !t.ContainsGenericParameters && typeof(IMvxValueConverter).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null))
			{
				var name = type.Name;
				name = name.EndsWith("ValueConverter") ? name[..^14] : name.EndsWith("Converter") ? name[..^9] : name;
				registry.AddOrOverwrite(name.StartsWith("Mvx") ? name[3..] : name, (IMvxValueConverter)Activator.CreateInstance(type));
			}
		}
	}
}

namespace MvvmCross.Binding.Bindings.Target
{
	public class MvxTargetChangedEventArgs : EventArgs
	{
		public MvxTargetChangedEventArgs(object value) => Value = value;

		public object Value { get; }
	}

	public interface IMvxTargetBinding : IDisposable
	{
		Type TargetValueType { get; }
		MvxBindingMode DefaultMode { get; }
		void SetValue(object value);
		void SubscribeToEvents();
		event EventHandler<MvxTargetChangedEventArgs> ValueChanged;
	}

	/// <summary>The binding engine calls SetValue on the UI thread and listens to ValueChanged after SubscribeToEvents.</summary>
	public abstract class MvxTargetBinding : IMvxTargetBinding
	{
		/// <summary>
		/// Holds the target by a strong reference, whereas the MvvmCross target binding keeps it
		/// through a weak reference.
		/// </summary>
		protected MvxTargetBinding(object target) => Target = target;

		protected object Target { get; }

		public abstract Type TargetValueType { get; }

		public virtual MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

		public abstract void SetValue(object value);

		public virtual void SubscribeToEvents() { }

		public event EventHandler<MvxTargetChangedEventArgs> ValueChanged;

		protected void FireValueChanged(object newValue) => ValueChanged?.Invoke(this, new MvxTargetChangedEventArgs(newValue));

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool isDisposing) { }

		protected static TValue As<TValue>(object value)
			=> value is TValue v ? v : value == null || value == MvxBindingConstant.UnsetValue ? default : (TValue)System.Convert.ChangeType(value, typeof(TValue), CultureInfo.InvariantCulture);
	}

	public abstract class MvxTargetBinding<TTarget, TValue> : MvxTargetBinding where TTarget : class
	{
		protected MvxTargetBinding(TTarget target) : base(target) { }

		protected new TTarget Target => (TTarget)base.Target;

		public override Type TargetValueType => typeof(TValue);

		public abstract override MvxBindingMode DefaultMode { get; }

		public sealed override void SetValue(object value) => SetValue(As<TValue>(value));

		protected abstract void SetValue(TValue value);

		protected void FireValueChanged(TValue newValue) => base.FireValueChanged(newValue);
	}

	/// <summary>Base of platform bindings that set values through SetValueImpl.</summary>
	public abstract class MvxConvertingTargetBinding<TTarget, TValue> : MvxTargetBinding<TTarget, TValue> where TTarget : class
	{
		protected MvxConvertingTargetBinding(TTarget target) : base(target) { }

		public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

		protected sealed override void SetValue(TValue value) => SetValueImpl(Target, value);

		protected abstract void SetValueImpl(TTarget target, TValue value);
	}
}

namespace MvvmCross.Binding.Bindings.Target.Construction
{
	public interface IMvxTargetBindingFactoryRegistry
	{
		void RegisterFactory(Type targetType, string targetName, Func<object, IMvxTargetBinding> factory);
		bool TryCreateBinding(object target, string targetName, out IMvxTargetBinding binding);
	}

	/// <summary>Lookup walks up the target's base types, so the most derived registration wins.</summary>
	public class MvxTargetBindingFactoryRegistry : IMvxTargetBindingFactoryRegistry
	{
		private readonly ConcurrentDictionary<(Type, string), Func<object, IMvxTargetBinding>> _factories = new ConcurrentDictionary<(Type, string), Func<object, IMvxTargetBinding>>();

		public void RegisterFactory(Type targetType, string targetName, Func<object, IMvxTargetBinding> factory) => _factories[(targetType, targetName)] = factory;

		/// <summary>
		/// Only registered factories are consulted, walking base classes. The MvvmCross registry
		/// also checks the target's interfaces and falls back to a reflection-based property
		/// binding when no factory matches.
		/// </summary>
		public bool TryCreateBinding(object target, string targetName, out IMvxTargetBinding binding)
		{
			for (var type = target?.GetType(); type != null; type = type.BaseType)
				if (_factories.TryGetValue((type, targetName), out var factory))
				{
					binding = factory(target);
					return true;
				}
			binding = null;
			return false;
		}
	}

	public static class MvxTargetBindingFactoryRegistryExtensions
	{
		public static void RegisterCustomBindingFactory<TView>(this IMvxTargetBindingFactoryRegistry registry, string customName, Func<TView, IMvxTargetBinding> creator)
			where TView : class
			=> registry.RegisterFactory(typeof(TView), customName, view => creator((TView)view));
	}
}
