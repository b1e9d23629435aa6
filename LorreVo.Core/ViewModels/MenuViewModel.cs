/*
 * Backs the side menu. Each of its four commands is created on first read and then cached. The
 * about, contact and settings commands log a trace and navigate to their screen. The logout
 * command first checks connectivity, then records that the logout was chosen by the user, asks the
 * authorization service to log out, and finally opens the startup screen as the new root.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using LoggingServices;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using LorreVo.Core.Contracts.Services;
using LorreVo.Core.Helpers;

namespace LorreVo.Core.ViewModels
{
	public class MenuViewModel : MvxViewModel
	{
		private static readonly ILogContext LogContext = LogHelper.CreateContext(typeof(MenuViewModel));
		private readonly IMvxNavigationService _navigationService;
		private readonly IAuthorizationService _authorizationService;
		private readonly IXamarinEssentials _xamarinEssentials;
		private readonly IConnectivityService _connectivityService;
		private readonly IUserDialogs _userDialogs;

		/// <summary>
		/// Each command property fills its backing field with ??= on first access, so a binding
		/// that reads the property again gets the same command instance back.
		/// </summary>
		private IMvxAsyncCommand _aboutUsCommand;
		private IMvxAsyncCommand _contactUsCommand;
		private IMvxAsyncCommand _settingsCommand;
		private IMvxAsyncCommand _logoutCommand;

		public Strings Strings { get; } = Strings.Default;

		public MenuViewModel(
			IMvxNavigationService navigationService,
			IAuthorizationService authorizationService,
			IXamarinEssentials xamarinEssentials,
			IConnectivityService connectivityService,
			IUserDialogs userDialogs)
		{
			_navigationService = navigationService;
			_authorizationService = authorizationService;
			_xamarinEssentials = xamarinEssentials;
			_connectivityService = connectivityService;
			_userDialogs = userDialogs;
		}

		public IMvxAsyncCommand AboutUsCommand => _aboutUsCommand ??=
			new MvxAsyncCommand(OnAboutUsCommand);

		private async Task OnAboutUsCommand()
		{
			LogContext.Trace();
			await _navigationService.Navigate<AboutViewModel>().ConfigureAwait(false);
		}

		public IMvxAsyncCommand ContactUsCommand => _contactUsCommand ??=
			new MvxAsyncCommand(OnContactUsCommand);

		private async Task OnContactUsCommand()
		{
			LogContext.Trace();
			await _navigationService.Navigate<ContactViewModel>().ConfigureAwait(false);
		}

		public IMvxAsyncCommand SettingsCommand => _settingsCommand ??=
			new MvxAsyncCommand(OnSettingsCommand);

		private async Task OnSettingsCommand()
		{
			LogContext.Trace();
			await _navigationService.Navigate<SettingsViewModel>().ConfigureAwait(false);
		}

		public IMvxAsyncCommand LogoutCommand => _logoutCommand ??=
			new MvxAsyncCommand(OnLogoutCommand);

		private async Task OnLogoutCommand()
		{
			LogContext.Trace();

			// Logout is refused while offline: the user sees an alert, and neither the preference
			// nor the session is touched.
			if (!_connectivityService.IsInternetConnectionAvailable)
			{
				LogContext.Info("No internet connection");
				await _userDialogs.AlertAsync(Resources.LogoutNoInternet).ConfigureAwait(false);
				return;
			}
			// The manual-logout flag is written before the logout call, so it is already stored
			// even if that call throws.
			_xamarinEssentials.PreferencesSet(Helpers.Constants.PreferencesLogoutManual, true);
			await _authorizationService.Logout(new CancellationTokenSource().Token).ConfigureAwait(false);
			// The bundle carries the IsRootView key with the text "True", because bool.ToString()
			// yields "True". The startup screen receives it as its navigation parameter.
			var option = new MvxBundle(new System.Collections.Generic.Dictionary<string, string> { { Helpers.Constants.IsRootView, true.ToString() } });
			await _navigationService.Navigate<StartupViewModel>(option).ConfigureAwait(false);
		}
	}
}
