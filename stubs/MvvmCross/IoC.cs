// Replacement of the MvvmCross IoC container.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using MvvmCross.IoC;

namespace MvvmCross
{
	public static class Mvx
	{
		public static IMvxIoCProvider IoCProvider { get; private set; } = new MvxIoCContainer();

		/// <summary>A new, empty container, as a new process of the app has.</summary>
		public static void Reset() => IoCProvider = new MvxIoCContainer();
	}
}

namespace MvvmCross.IoC
{
	public interface IMvxIoCProvider
	{
		bool CanResolve(Type type);
		bool TryResolve(Type type, out object resolved);
		bool TryResolve<T>(out T resolved) where T : class;
		T Resolve<T>() where T : class;
		void RegisterSingleton<T>(T instance) where T : class;
		void RegisterSingleton<T>(Func<T> constructor) where T : class;
		void RegisterType<TFrom, TTo>() where TFrom : class where TTo : class, TFrom;
		object IoCConstruct(Type type);
		T IoCConstruct<T>() where T : class;
	}

	public static class MvxIoCContainerExtensions
	{
		public static void LazyConstructAndRegisterSingleton<TInterface, TType>(this IMvxIoCProvider ioc)
			where TInterface : class where TType : class, TInterface
			=> ioc.RegisterSingleton<TInterface>(() => ioc.IoCConstruct<TType>());
	}

	/// <summary>A later registration replaces an earlier one; construction may re-enter.</summary>
	public class MvxIoCContainer : IMvxIoCProvider
	{
		private sealed class Entry
		{
			public Func<object> Create;
			public bool Singleton, Built, Building;
			public object Instance;
		}

		private readonly Dictionary<Type, Entry> _entries = new Dictionary<Type, Entry>();

		private void Set(Type type, Entry entry) { lock (_entries) _entries[type] = entry; }

		private Entry Get(Type type) { lock (_entries) return _entries.TryGetValue(type, out var e) ? e : null; }

		public bool CanResolve(Type type) => Get(type) != null;

		public bool TryResolve(Type type, out object resolved)
		{
			var entry = Get(type);
			resolved = entry == null ? null : Build(entry, type);
			return entry != null;
		}

		public bool TryResolve<T>(out T resolved) where T : class
		{
			var ok = TryResolve(typeof(T), out var o);
			resolved = o as T;
			return ok;
		}

		/// <summary>
		/// An unregistered type throws InvalidOperationException in this stub, where MvvmCross
		/// throws MvxIoCResolveException.
		/// </summary>
		public T Resolve<T>() where T : class
			=> TryResolve(typeof(T), out var o) ? (T)o : throw new InvalidOperationException("Nothing is registered for " + typeof(T).FullName);

		public void RegisterSingleton<T>(T instance) where T : class
			=> Set(typeof(T), new Entry { Singleton = true, Built = true, Instance = instance });

		public void RegisterSingleton<T>(Func<T> constructor) where T : class
			=> Set(typeof(T), new Entry { Singleton = true, Create = constructor });

		public void RegisterType<TFrom, TTo>() where TFrom : class where TTo : class, TFrom
			=> Set(typeof(TFrom), new Entry { Create = () => IoCConstruct(typeof(TTo)) });

		private static object Build(Entry entry, Type type)
		{
			if (!entry.Singleton)
				return entry.Create();
			lock (entry)
			{
				if (entry.Built)
					return entry.Instance;
				if (entry.Building)
					throw new InvalidOperationException("Circular dependency while building " + type.FullName);
				entry.Building = true;
				try
				{
					entry.Instance = entry.Create();
					entry.Built = true;
				}
				finally
				{
					entry.Building = false;
				}
				return entry.Instance;
			}
		}

		/// <summary>The public constructor with most parameters, all registered or optional.</summary>
		public object IoCConstruct(Type type)
		{
			var ctor = type.GetConstructors()
				.OrderByDescending(c => c.GetParameters().Length)
				.FirstOrDefault(c => c.GetParameters().All(p => CanResolve(p.ParameterType) || p.HasDefaultValue))
				?? throw new InvalidOperationException("No constructor of " + type.FullName + " has only registered parameters");
			var args = ctor.GetParameters()
				.Select(p => TryResolve(p.ParameterType, out var v) ? v : p.DefaultValue)
				.ToArray();
			try
			{
				return ctor.Invoke(args);
			}
			catch (TargetInvocationException e) when (e.InnerException != null)
			{
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				throw;
			}
		}

		public T IoCConstruct<T>() where T : class => (T)IoCConstruct(typeof(T));
	}
}
