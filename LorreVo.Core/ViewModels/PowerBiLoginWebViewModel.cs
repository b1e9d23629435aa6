/*
 * Hosts a login web page. The navigation parameter is the login URI to show, and the screen
 * returns a bool result when it closes. The close command passes its bool argument back to the
 * caller as that result. The error command only shows a generic alert.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using LoggingServices;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using LorreVo.Core.Helpers;

namespace LorreVo.Core.ViewModels
{
	public class PowerBiLoginWebViewModel : MvxViewModel<string, bool>
	{
		protected static readonly ILogContext LogContext = LogHelper.CreateContext(typeof(PowerBiLoginWebViewModel));
		private readonly IMvxNavigationService _navigationService;
		private readonly IUserDialogs _userDialogs;

		private IMvxAsyncCommand<bool> _closeCommand;
		private IMvxAsyncCommand _errorCommand;

		public string LoginUri { get; private set; }

		public string Title => Resources.PowerBiLoginLabel;

		public IMvxAsyncCommand<bool> CloseCommand => _closeCommand ??=
			new MvxAsyncCommand<bool>(OnCloseCommand);

		public IMvxAsyncCommand ErrorCommand =>
			_errorCommand ??= new MvxAsyncCommand(OnErrorCommand);

		/// <summary>
		/// The menu is built through the IoC container so its services are injected. Each instance
		/// of this screen gets its own menu.
		/// </summary>
		public MenuViewModel Menu { get; } = Mvx.IoCProvider.IoCConstruct<MenuViewModel>();

		public PowerBiLoginWebViewModel(IMvxNavigationService navigationService, IUserDialogs userDialogs)
		{
			_navigationService = navigationService;
			_userDialogs = userDialogs;
		}

		public override void Prepare(string loginUri)
		{
			LoginUri = loginUri;
		}

		private async Task OnCloseCommand(bool shouldRefresh)
		{
			// shouldRefresh becomes the result of the navigation that opened this screen.
			await _navigationService.Close(this, shouldRefresh).ConfigureAwait(false);
		}

		private async Task OnErrorCommand()
		{
			await _userDialogs.AlertAsync(Resources.PowerBiLoginGenericError).ConfigureAwait(false);
		}
	}
}
