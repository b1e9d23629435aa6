/*
 * Shows a list of charts one at a time as web pages, one chart per slide. A System.Timers.Timer
 * moves to the next chart on each interval. The Previous and Next commands step by hand and
 * restart the countdown. The pause command stops or starts the timer, and the interval command
 * sets a new period of up to 60 seconds. The timer is created when the view appears, stopped when
 * the view disappears or the app is deactivated, and restarted on activation unless the user
 * paused it. Both the timer thread and the commands change _currentChartIndex, which always wraps
 * within the chart count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using WelvaTroCommon.Model.DataViews;
using LorreVo.Core.Contracts.Primitives;
using LorreVo.Core.Contracts.Services;
using Timer = System.Timers.Timer;

namespace LorreVo.Core.ViewModels
{
    public class SlideshowViewModel : WebViewModel<IEnumerable<ChartInfo>>
    {
        /// <summary>
        /// A new timer moves forward one chart every 10 seconds until the interval prompt changes
        /// its period.
        /// </summary>
        private const int DefaultTimeIntervalInMilliseconds = 10000;
        private const int MaxTimeIntervalInSeconds = 60;

        /// <summary>
        /// Stays null until Prepare gets a non-empty sequence. While it is null, every chart and
        /// index step returns early.
        /// </summary>
        private IEnumerable<ChartInfo> _charts;
        /// <summary>
        /// Zero-based position in _charts. Only the two wrap-around helpers change it, and they
        /// keep it in 0..Count-1.
        /// </summary>
        private int _currentChartIndex;
        private Timer _timer;

        private readonly ILifecycleService _lifecycleService;

        public ChartInfo CurrentChart { get; private set; }

        public IMvxAsyncCommand PreviousChartCommand { get; private set; }
        public IMvxAsyncCommand NextChartCommand { get; private set; }

        public SlideshowViewModel(IMvxNavigationService navigationService, IAuthorizationService authorizationService, ICookiesSync cookiesSync, IUserDialogs userDialogs, IUrlNavigationService urlNavigationService, IConnectivityService connectivityService, ILifecycleService lifecycleService, INotificationsStatusSource notificationsStatusSource, INotificationsSource notificationsSource, IAutoRefreshService autoRefreshService, IDatabaseService dbService)
            : base(navigationService, authorizationService, cookiesSync, userDialogs, urlNavigationService, connectivityService, notificationsStatusSource, notificationsSource, autoRefreshService, dbService)
        {
            _lifecycleService = lifecycleService;

            PreviousChartCommand = new MvxAsyncCommand(PreparePreviousChart);
            NextChartCommand = new MvxAsyncCommand(PrepareNextChart);
        }

        /// <summary>
        /// A null parameter passes this check, because null == 0 is false. It then leaves _charts
        /// null, so nothing is shown. An empty sequence returns before _charts is set. Otherwise
        /// the chart at index 0 is loaded.
        /// </summary>
        public override async void Prepare(IEnumerable<ChartInfo> parameter)
        {
            if (parameter?.Count() == 0)
                return;

            _charts = parameter;
            await PrepareCurrentChart().ConfigureAwait(false);
        }

        public override void ViewAppeared()
        {
            // Each appearance replaces the timer with a new one at the default interval. An
            // interval set through ChangeIntervalCommand therefore lasts only until the view
            // disappears.
            InitializeTimer();

            // Subscribed here and removed in ViewDisappeared. Repeated appear and disappear cycles
            // keep exactly one subscription while the view is shown.
            _lifecycleService.AppActivated += _lifecycleService_AppActivated;
            _lifecycleService.AppDeactivated += _lifecycleService_AppDeactivated;
        }

        public override void ViewDisappeared()
        {
            // Only stopped; the next appearance builds a new timer.
            _timer?.Stop();

            _lifecycleService.AppActivated -= _lifecycleService_AppActivated;
            _lifecycleService.AppDeactivated -= _lifecycleService_AppDeactivated;
        }

        private void _lifecycleService_AppActivated()
        {
            // Resumes unless the user had paused.
            if (!IsTimerPaused)
                StartTimer();
        }

        private void _lifecycleService_AppDeactivated()
        {
            // Stops without touching IsTimerPaused, so AppActivated can tell this stop apart from
            // a user pause.
            _timer?.Stop();
        }

        #region Timer

        private void InitializeTimer()
        {
            // A running timer is stopped before the field is replaced, so the old instance no
            // longer advances the slides.
            if (_timer?.Enabled ?? false)
                _timer.Stop();

            _timer = new Timer
            {
                Interval = DefaultTimeIntervalInMilliseconds
            };
            _timer.Elapsed += Timer_Elapsed;

            _timer.Start();
        }

        private void StartTimer()
        {
            // There is no timer until ViewAppeared has run, so an activation before that creates
            // and starts one.
            if (_timer == null)
            {
                InitializeTimer();
                return;
            }

            _timer.Start();
        }

        /// <summary>
        /// System.Timers.Timer raises this on a thread-pool thread, so it can run at the same time
        /// as the step commands. It moves one chart forward, wrapping from the last chart to the
        /// first.
        /// </summary>
        private async void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            IncrementCurrentChartIndex();
            await PrepareCurrentChart().ConfigureAwait(false);
        }

        #endregion

        #region Prepare/Update chart

        private async Task PrepareCurrentChart()
        {
            if (_charts == null)
                return;

            // ElementAt re-enumerates the sequence on each call, and both index helpers
            // call Count(), so a lazily built sequence is evaluated again on every step.
            CurrentChart = _charts.ElementAt(_currentChartIndex);
            // Title is set before the URL is parsed. A bad URL therefore still shows the new
            // chart's name, while Uri keeps the previous page.
            Title = CurrentChart.DisplayName;
            try
            {
                // new Uri throws ArgumentNullException for a null Url and UriFormatException for a
                // malformed or relative one. Both cases show the same alert.
                Uri = new Uri(CurrentChart.Url);
            }
            catch (ArgumentNullException )
            {
                await UserDialogs.AlertAsync(Resources.UrlError).ConfigureAwait(false);
            }
            catch (UriFormatException)
            {
                await UserDialogs.AlertAsync(Resources.UrlError).ConfigureAwait(false);
            }
        }

        private Task PrepareNextChart()
        {
            // Restarting the countdown gives a chart chosen by hand a full interval before the
            // timer moves on. While paused, the timer stays stopped.
            if (!IsTimerPaused)
                ResetTimer();

            IncrementCurrentChartIndex();

            return PrepareCurrentChart();
        }

        private Task PreparePreviousChart()
        {
            if (!IsTimerPaused)
                ResetTimer();

            DecrementCurrentChartIndex();

            return PrepareCurrentChart();
        }

        /// <summary>
        /// Stop then Start restarts the interval count from zero. Before ViewAppeared there is no
        /// timer, so nothing happens.
        /// </summary>
        private void ResetTimer()
        {
            if (_timer == null)
                return;

            _timer.Stop();
            _timer.Start();
        }

        private void DecrementCurrentChartIndex()
        {
            if (_charts == null)
                return;

            // Wraps backwards: with 5 charts, index 0 goes to 4. Assigned once, so a timer step on
            // another thread never reads an index out of range.
            _currentChartIndex = _currentChartIndex - 1 < 0 ? _charts.Count() - 1 : _currentChartIndex - 1;
        }

        private void IncrementCurrentChartIndex()
        {
            if (_charts == null)
                return;

            // Wraps forwards: with 5 charts, index 4 goes to 0; assigned once, as above.
            _currentChartIndex = _currentChartIndex + 1 >= _charts.Count() ? 0 : _currentChartIndex + 1;
        }

        #endregion

        #region Properties

        private string _title;
        /// <summary>
        /// The getter reads base.Title. The setter writes base first, then stores the same value in
        /// _title through SetProperty, which raises a Title change only when the value differs.
        /// </summary>
        public override string Title
        {
            get => base.Title;
            protected set
            {
                base.Title = value;
                SetProperty(ref _title, value);
            }
        }

        private bool _isTimerPaused;
        /// <summary>
        /// Only PauseCommand sets this. The activation handler and both step commands read it to
        /// decide whether the timer may run.
        /// </summary>
        public bool IsTimerPaused
        {
            get => _isTimerPaused;
            set => SetProperty(ref _isTimerPaused, value);
        }

        #endregion

        #region Commands

        private IMvxCommand _pauseCommand;
        public IMvxCommand PauseCommand => _pauseCommand ?? (_pauseCommand = new MvxCommand(OnPauseCommand));

        /// <summary>
        /// Toggles by the timer's Enabled state, not by IsTimerPaused. For example, a timer stopped
        /// by app deactivation gets started here and marked not paused.
        /// </summary>
        private void OnPauseCommand()
        {
            if (_timer == null)
                return;

            if (_timer.Enabled)
            {
                IsTimerPaused = true;
                _timer.Stop();
            }
            else
            {
                IsTimerPaused = false;
                _timer.Start();
            }
        }

        private IMvxAsyncCommand _changeIntervalCommand;
        public IMvxAsyncCommand ChangeIntervalCommand => _changeIntervalCommand ?? (_changeIntervalCommand = new MvxAsyncCommand(OnChangeIntervalCommand));

        private async Task OnChangeIntervalCommand()
        {
            if (_timer == null)
                return;

            // Shows the current period in seconds as the placeholder. For example, an Interval of
            // 10000 ms becomes "10".
            var intervalInSeconds = (_timer.Interval / 1000).ToString();
            var promptResult = await UserDialogs
                .PromptAsync(Resources.SlideshowTimingInputTitle, inputType: InputType.Default, placeholder: string.Format(Resources.SlideshowTimingInputPlaceholder, intervalInSeconds))
                .ConfigureAwait(false);
            // Cancelling the prompt leaves the interval unchanged and shows no alert.
            if (promptResult.Ok)
            {
                // The value is parsed with the current culture, and only values above 0 and up to
                // 60 are accepted. For example, "2.5" becomes an Interval of 2500 ms. Each kind of
                // rejected input shows its own alert and keeps the old interval.
                if (!double.TryParse(promptResult.Value, out var newTimingInSeconds))
                {
                    await UserDialogs.AlertAsync(Resources.SlideshowTimingIncorrect).ConfigureAwait(false);
                    return;
                }

                if (newTimingInSeconds <= 0)
                {
                    await UserDialogs.AlertAsync(Resources.SlideshowTimingLessThanZero).ConfigureAwait(false);
                    return;
                }

                if (newTimingInSeconds > MaxTimeIntervalInSeconds)
                {
                    await UserDialogs.AlertAsync(string.Format(Resources.SlideshowTimingTooBig, MaxTimeIntervalInSeconds)).ConfigureAwait(false);
                    return;
                }

                _timer.Interval = newTimingInSeconds * 1000;
            }
        }

        #endregion
    }
}
