/*
 * Shows one chart in the web view and lets the user step to the chart before or after it and rate
 * it as useful or not useful. Stepping relies on the PreviousChart and NextChart links already set
 * on each chart. PrepareZone copies those links into CanGoPrevious and CanGoNext, sets the title,
 * the app URL and the web Uri, then loads the chart's stored rating from the zone source. The
 * rating commands post to the same source and toggle IsUseful, showing the feedback alert only
 * when a rating is newly set.
 */
using LoggingServices;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using LorreVo.Auth;
using LorreVo.Core.Contracts.Primitives;
using LorreVo.Core.Contracts.Services;
using LorreVo.Core.Exceptions;
using LorreVo.Core.Helpers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Acr.UserDialogs;

namespace LorreVo.Core.ViewModels
{
    /// <summary>
    /// The tuple carries the chart to show and, optionally, the list it was opened from.
    /// </summary>
    public class ZoneViewModel : WebViewModel<Tuple<ChartInfo, IEnumerable<ChartInfo>>>, IBugReportingSubject
    {
        private readonly IZoneSource _zoneSource;
        private ChartInfo _previousChart;
        private ChartInfo _nextChart;

        public override string Url { get; protected set; }

        private string _title;
        public override string Title
        {
            get => _title;
            protected set => SetProperty(ref _title, value);
        }

        private bool _canGoNext;
        public bool CanGoNext
        {
            get => _canGoNext;
            set => SetProperty(ref _canGoNext, value);
        }

        private bool _canGoPrevious;
        public bool CanGoPrevious
        {
            get => _canGoPrevious;
            set => SetProperty(ref _canGoPrevious, value);
        }

        public IMvxAsyncCommand PreviousChartCommand { get; private set; }
        public IMvxAsyncCommand NextChartCommand { get; private set; }

        private IMvxAsyncCommand _rateChartYesCommand;
        public IMvxAsyncCommand RateChartYesCommand
        {
            get => _rateChartYesCommand ??= new MvxAsyncCommand(OnRateChartYesCommand);
        }

        private IMvxAsyncCommand _rateChartNoCommand;
        public IMvxAsyncCommand RateChartNoCommand
        {
            get => _rateChartNoCommand ??= new MvxAsyncCommand(OnRateChartNoCommand);
        }

        public Strings Strings { get; } = Strings.Default;

        /// <summary>
        /// Null when no rating is known; otherwise it holds the last rating that was sent or
        /// loaded.
        /// </summary>
        private bool? _isUseful = null;
        public bool? IsUseful
        {
            get => _isUseful;
            set => SetProperty(ref _isUseful, value);
        }

        private IMvxAsyncCommand<string> _powerBiLoginCommand;

        public IMvxAsyncCommand<string> PowerBiLoginCommand
        {
            get => _powerBiLoginCommand ??= new MvxAsyncCommand<string>(OnPowerBiLoginCommand);
        }

        /// <summary>
        /// Raised only after the login page reports success, so listeners can reload the chart.
        /// </summary>
        public event Action ReloadOnPowerBiLogin;

        public ChartInfo CurrentChart { get; private set; }
        public IEnumerable<ChartInfo> LastDisplayedList { get; private set; }

        public ZoneViewModel(
            IMvxNavigationService navigationService,
            IAuthorizationService authorizationService,
            ICookiesSync cookiesSync,
            IUserDialogs userDialogs,
            IUrlNavigationService urlNavigationService,
            IConnectivityService connectivityService,
            IZoneSource zoneSource,
            INotificationsStatusSource notificationsStatusSource,
            INotificationsSource notificationsSource,
            IAutoRefreshService autoRefreshService,
            IDatabaseService dbService) 
            : base(
                  navigationService, 
                  authorizationService,
                  cookiesSync, 
                  userDialogs, 
                  urlNavigationService, 
                  connectivityService,
                  notificationsStatusSource,
                  notificationsSource,
                  autoRefreshService,
                  dbService)
        {
            _zoneSource = zoneSource;
            PreviousChartCommand = new MvxAsyncCommand(OnPreviousChartAction);
            NextChartCommand = new MvxAsyncCommand(OnNextChartAction);
        }

        public async override void Prepare(Tuple<ChartInfo, IEnumerable<ChartInfo>> parameter)
        {
            // Item2 is kept only when non-null, so a chart opened without a list leaves any
            // earlier LastDisplayedList on this instance in place.
            if (parameter.Item2 != null)
            {
                LastDisplayedList = parameter.Item2;
            }

            await PrepareZone(parameter.Item1).ConfigureAwait(false);
        }

        private async Task OnPowerBiLoginCommand(string loginUri)
        {
            if (await NavigationService.Navigate<PowerBiLoginWebViewModel, string, bool>(loginUri).ConfigureAwait(false))
            {
                ReloadOnPowerBiLogin?.Invoke();
            }
        }

        private async Task OnPreviousChartAction()
        {
            // Stepping reuses PrepareZone with the stored neighbour, and that chart's own links
            // then decide where the next step can go.
            if (CanGoPrevious)
            {
                await PrepareZone(_previousChart).ConfigureAwait(false);
            }
        }

        private async Task OnNextChartAction()
        {
            if (CanGoNext)
            {
                await PrepareZone(_nextChart).ConfigureAwait(false);
            }
        }

        private async Task OnRateChartYesCommand()
        {
            LogContext.Trace();

            try
            {
                // The request goes out first; if it throws, IsUseful keeps its old value. From
                // null or false, the flag becomes true and the alert is shown. A second Yes on a
                // chart already rated useful sends the request again but drops the flag to null
                // without an alert.
                await _zoneSource.RateChartAsUseful(CurrentChart.Id).ConfigureAwait(false);

                if(IsUseful == true)
                {              
                    IsUseful = null;
                }
                else
                {
                    IsUseful = true;
    
                    await UserDialogs.AlertAsync(Resources.RateChartFeedback).ConfigureAwait(false);
                }
            }
            catch (NoInternetConnectionException)
            {
                await OnInternetConnectionExceptionShowDialogAsync().ConfigureAwait(false);
            }
        }

        private async Task OnRateChartNoCommand()
        {
            LogContext.Trace();

            try
            {
                // Mirrors the Yes command: from null or true the flag becomes false with the
                // alert, and from false it drops back to null.
                await _zoneSource.RateChartAsNotUseful(CurrentChart.Id).ConfigureAwait(false);

                if (IsUseful == false)
                {
                    IsUseful = null;
                }
                else
                {
                    IsUseful = false;

                    await UserDialogs.AlertAsync(Resources.RateChartFeedback).ConfigureAwait(false);
                }
            }
            catch (NoInternetConnectionException)
            {
                await OnInternetConnectionExceptionShowDialogAsync().ConfigureAwait(false);
            }
        }

        private async Task OnInternetConnectionExceptionShowDialogAsync()
        {
            LogContext.Info("No Internet connection on rate chart.");
            await UserDialogs.AlertAsync(Resources.NoInternet).ConfigureAwait(false);
        }

        /// <summary>
        /// Any failure is only logged, leaving IsUseful at the value PrepareZone took from the
        /// chart.
        /// </summary>
        private async Task GetRateForChart()
        {
            LogContext.Trace();

            try
            {
                IsUseful = await _zoneSource.GetRateForChart(CurrentChart.Id).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                LogContext.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Text attached to bug reports, naming the chart's title and its app URL.
        /// </summary>
        public string ReportContext => $"Chart {Title}.\nUrl: {Url}.";

        private async Task PrepareZone(ChartInfo parameter)
        {
            // A null chart is ignored, so the chart already on screen stays.
            if (parameter != null)
            {
                CurrentChart = parameter;
                _previousChart = parameter.PreviousChart;
                _nextChart = parameter.NextChart;
                CanGoNext = _nextChart != null;
                CanGoPrevious = _previousChart != null;

                // Tells bound controls to query the commands again now that the flags have
                // changed.
                PreviousChartCommand.RaiseCanExecuteChanged();
                NextChartCommand.RaiseCanExecuteChanged();

                Title = parameter.DisplayName;
                // The new chart's own rating until the fetch below answers.
                IsUseful = parameter.IsUseful;
                // Url is the app's own address built from the engagement, dashboard and chart ids,
                // while Uri below comes from the chart's own Url.
                Url = UrlGeneratorAndParser.GenerateUrl(parameter.EngagementId, parameter.DashboardId, parameter.Id);

                try
                {
                    // new Uri throws ArgumentNullException for a null Url and UriFormatException
                    // for a malformed one; either way Uri is cleared and the rating fetch is
                    // skipped.
                    Uri = new Uri(parameter.Url);

                    await GetRateForChart().ConfigureAwait(false);
                }
                catch (ArgumentNullException e)
                {
                    LogContext.Error(e.ToString());
                    Uri = null;
                }
                catch (UriFormatException e)
                {
                    LogContext.Error(e.ToString());
                    Uri = null;
                }
            }
        }
    }
}
