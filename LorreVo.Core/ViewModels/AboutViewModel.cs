/*
 * Shows the about-us header and text taken from the resource strings, along with a menu and the
 * shared strings. It has no logic of its own beyond refreshing each time its view appears.
 */
using Acr.UserDialogs;
using MvvmCross.IoC;
using MvvmCross.Navigation;
using LorreVo.Core.Contracts.Services;
using LorreVo.Core.Helpers;

namespace LorreVo.Core.ViewModels
{
    public class AboutViewModel : BaseViewModel
    {
        public string AboutUsText => Resources.AboutUsText;

        /// <summary>
        /// The title is fixed from resources when the view model is created, while Url is left
        /// unset here.
        /// </summary>
        public override string Title { get; protected set; } = Resources.AboutUsHeader;
        public override string Url { get; protected set; }

        /// <summary>
        /// Each AboutViewModel gets its own MenuViewModel, built through the container so its
        /// constructor dependencies are resolved from it.
        /// </summary>
        public MenuViewModel Menu { get; } = MvvmCross.Mvx.IoCProvider.IoCConstruct<MenuViewModel>();
        public Strings Strings { get; } = Strings.Default;

        public AboutViewModel(IMvxNavigationService navigationService, IConnectivityService connectivityService, INotificationsStatusSource notificationsStatusSource,
            INotificationsSource notificationsSource, IAutoRefreshService autoRefreshService, IDatabaseService dbService)
            : base(navigationService, connectivityService, notificationsStatusSource, notificationsSource, autoRefreshService, dbService)
        {
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // Refresh runs after the base appearance handling, on every appearance and not just
            // the first.
            Refresh();
        }
    }
}
