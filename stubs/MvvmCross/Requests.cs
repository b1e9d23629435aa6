// Replacement of MvvmCross requests, bundles, view-model loader, navigation serializer and application start.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Base;
using MvvmCross.Navigation;
using MvvmCross.Navigation.EventArguments;
using Newtonsoft.Json;

namespace MvvmCross.ViewModels
{
	public interface IMvxBundle
	{
		IDictionary<string, string> Data { get; }
	}

	public class MvxBundle : IMvxBundle
	{
		public MvxBundle(IDictionary<string, string> data = null)
		{
			Data = data == null ? new Dictionary<string, string>() : new Dictionary<string, string>(data);
		}

		public IDictionary<string, string> Data { get; }
	}

	public class MvxViewModelRequest
	{
		public MvxViewModelRequest() { }

		public MvxViewModelRequest(Type viewModelType) => ViewModelType = viewModelType;

		public Type ViewModelType { get; set; }
		public IDictionary<string, string> ParameterValues { get; set; }
		public IDictionary<string, string> PresentationValues { get; set; }
	}

	public class MvxViewModelRequest<TViewModel> : MvxViewModelRequest where TViewModel : IMvxViewModel
	{
		public MvxViewModelRequest() : base(typeof(TViewModel)) { }

		public static MvxViewModelRequest GetDefaultRequest() => new MvxViewModelRequest<TViewModel>();
	}

	/// <summary>Carries an already loaded view model for the view to show.</summary>
	public class MvxViewModelInstanceRequest : MvxViewModelRequest
	{
		public MvxViewModelInstanceRequest(Type viewModelType) : base(viewModelType) { }

		public MvxViewModelInstanceRequest(IMvxViewModel viewModelInstance) : base(viewModelInstance.GetType())
		{
			ViewModelInstance = viewModelInstance;
		}

		[JsonIgnore]
		public IMvxViewModel ViewModelInstance { get; set; }
	}

	public interface IMvxViewModelLoader
	{
		IMvxViewModel LoadViewModel(MvxViewModelRequest request, IMvxBundle savedState, IMvxNavigateEventArgs navigationArgs = null);
		IMvxViewModel LoadViewModel<TParameter>(MvxViewModelRequest request, TParameter param, IMvxBundle savedState, IMvxNavigateEventArgs navigationArgs = null);
	}

	/// <summary>IoCConstruct, Prepare(), Prepare(param), then Initialize() as InitializeTask.</summary>
	public class MvxViewModelLoader : IMvxViewModelLoader
	{
		/// <summary>
		/// savedState and navigationArgs are ignored here; MvvmCross's loader reloads the view
		/// model's state from a saved-state bundle.
		/// </summary>
		public IMvxViewModel LoadViewModel(MvxViewModelRequest request, IMvxBundle savedState, IMvxNavigateEventArgs navigationArgs = null)
		{
			if (request is MvxViewModelInstanceRequest { ViewModelInstance: { } instance })
				return instance;
			var viewModel = (IMvxViewModel)Mvx.IoCProvider.IoCConstruct(request.ViewModelType);
			viewModel.Prepare();
			return Initialize(viewModel);
		}

		public IMvxViewModel LoadViewModel<TParameter>(MvxViewModelRequest request, TParameter param, IMvxBundle savedState, IMvxNavigateEventArgs navigationArgs = null)
		{
			if (request is MvxViewModelInstanceRequest { ViewModelInstance: { } instance })
				return instance;
			var viewModel = (IMvxViewModel)Mvx.IoCProvider.IoCConstruct(request.ViewModelType);
			if (viewModel is not IMvxViewModel<TParameter> withParameter)
				throw new InvalidCastException(request.ViewModelType.FullName + " does not take a parameter of type " + typeof(TParameter).FullName);
			viewModel.Prepare();
			withParameter.Prepare(param);
			return Initialize(viewModel);
		}

		private static IMvxViewModel Initialize(IMvxViewModel viewModel)
		{
			try
			{
				viewModel.InitializeTask = viewModel.Initialize() ?? Task.CompletedTask;
			}
			catch (Exception e)
			{
				viewModel.InitializeTask = Task.FromException(e);
			}
			return viewModel;
		}
	}

	public interface IMvxNavigationSerializer
	{
		IMvxTextSerializer Serializer { get; }
	}

	/// <summary>JSON; types by full name, found among the loaded assemblies.</summary>
	public class MvxNavigationSerializer : IMvxNavigationSerializer, IMvxTextSerializer
	{
		private sealed class TypeByName : JsonConverter<Type>
		{
			public override void WriteJson(JsonWriter writer, Type value, JsonSerializer serializer) => writer.WriteValue(value?.FullName);

			public override Type ReadJson(JsonReader reader, Type objectType, Type existingValue, bool hasExistingValue, JsonSerializer serializer)
			{
				var name = (string)reader.Value;
				return name == null ? null : AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null)
					?? throw new JsonSerializationException("Unknown type " + name);
			}
		}

		private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { Converters = { new TypeByName() } };

		public IMvxTextSerializer Serializer => this;

		public string SerializeObject(object toSerialise) => JsonConvert.SerializeObject(toSerialise, Settings);

		public T DeserializeObject<T>(string inputText) => JsonConvert.DeserializeObject<T>(inputText, Settings);
	}

	public interface IMvxApplication
	{
		void Initialize();
	}

	public class MvxApplication : IMvxApplication
	{
		public virtual void Initialize() { }

		/// <summary>Registers an IMvxAppStart that navigates to TViewModel.</summary>
		protected void RegisterAppStart<TViewModel>() where TViewModel : IMvxViewModel
			=> Mvx.IoCProvider.RegisterSingleton<IMvxAppStart>(() => new MvxAppStart<TViewModel>(Mvx.IoCProvider.Resolve<IMvxNavigationService>()));
	}

	public interface IMvxAppStart
	{
		bool IsStarted { get; }
		Task StartAsync(object hint = null);
	}

	public class MvxAppStart<TViewModel> : IMvxAppStart where TViewModel : IMvxViewModel
	{
		private readonly IMvxNavigationService _navigationService;
		private int _started;

		public MvxAppStart(IMvxNavigationService navigationService) => _navigationService = navigationService;

		public bool IsStarted => Volatile.Read(ref _started) == 1;

		public async Task StartAsync(object hint = null)
		{
			if (Interlocked.Exchange(ref _started, 1) == 1)
				return;
			try
			{
				await _navigationService.Navigate<TViewModel>().ConfigureAwait(false);
			}
			catch
			{
				Volatile.Write(ref _started, 0);
				throw;
			}
		}
	}
}

namespace MvvmCross.Core
{
	public static class MvxSimplePropertyDictionaryExtensions
	{
		public static IDictionary<string, string> SafeGetData(this MvvmCross.ViewModels.IMvxBundle bundle) => bundle?.Data;
	}
}
