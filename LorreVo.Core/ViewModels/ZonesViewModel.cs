/*
 * Shows the charts of one dashboard as a list that can be filtered by tags and searched by name.
 * Prepare stores the dashboard id, title and URL. When the view appears, the inner list view model
 * loads through LoadList, which fetches the charts and builds the coloured tag list. Search and
 * tag taps rebuild ListViewModel.List from FullList, sorted by Order, then refresh the
 * next/previous links so chart navigation follows the visible list. ViewDisappearing cancels any
 * load still in progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using LoggingServices;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using LorreVo.Core.Contracts.Primitives;
using LorreVo.Core.Contracts.Services;
using LorreVo.Core.Contracts.ViewModels;
using LorreVo.Core.Helpers;
using DataViews = WelvaTroCommon.Model.DataViews;

namespace LorreVo.Core.ViewModels
{
    public class ZonesViewModel : AuthorizedViewModel<DashboardInfo>, IBugReportingSubject
    {
        private static readonly ILogContext LogContext = LogHelper.CreateContext(typeof(ZonesViewModel));

        private readonly IZoneSource _zoneSource;
        private readonly ICacheService _cacheService;
        private readonly IZoneClickHandler _zoneClickHandler;
        private readonly IChartNavigationService _chartNavigationService;

        /// <summary>
        /// Set in Prepare and read by LoadList, so Prepare has to run before the list loads; it
        /// stays 0 when Prepare gets a null parameter.
        /// </summary>
        private int _boardInfoId;
        private MvxObservableCollection<TagInfo>? _tagList;
        private int _fullListItemsCount;
        private IMvxAsyncCommand? _slideshowCommand;
        private IMvxCommand<TagInfo>? _tagTappedCommand;

        /// <summary>
        /// Text attached to bug reports; it combines the dashboard title and the URL built in
        /// Prepare.
        /// </summary>
        public string ReportContext => $"Charts list for dashboard {Title}. \n Url: {Url}.";

        public override string Title { get; protected set; }

        public override string Url { get; protected set; }

        public IListViewModel<ChartInfo>? ListViewModel { get; internal set; }

        public MvxObservableCollection<TagInfo>? TagList
        {
            get => _tagList;
            set => SetProperty(ref _tagList, value);
        }

        public int FullListItemsCount
        {
            get => _fullListItemsCount;
            set => SetProperty(ref _fullListItemsCount, value);
        }

        public IMvxAsyncCommand SlideshowCommand => _slideshowCommand ??=
            new MvxAsyncCommand(OnSlideshowCommand);

        public IMvxCommand<TagInfo> TagTappedCommand => _tagTappedCommand ??=
            new MvxCommand<TagInfo>(OnTagTappedCommand);

        public ZonesViewModel(
            IMvxNavigationService navigationService,
            IZoneSource zoneSource,
            IAuthorizationService authorizationService,
            ICookiesSync cookiesSync,
            ICacheService cacheService,
            IUserDialogs userDialogs,
            IUrlNavigationService urlNavigationService,
            IZoneClickHandler zoneClickHandler,
            IConnectivityService connectivityService,
            IChartNavigationService chartNavigationService,
            INotificationsStatusSource notificationsStatusSource,
            INotificationsSource notificationsSource,
            IAutoRefreshService autoRefreshService,
            IDatabaseService dbService
            )
            : base(navigationService, authorizationService, cookiesSync, userDialogs, urlNavigationService,
                connectivityService, notificationsStatusSource, notificationsSource, autoRefreshService, 
                dbService)
        {
            _zoneSource = zoneSource;
            _cacheService = cacheService;
            _zoneClickHandler = zoneClickHandler;
            _chartNavigationService = chartNavigationService;

            // Ties the generic list to this screen: LoadList supplies its items, Search handles
            // its query, OnZoneTapped handles taps, and the empty-list text comes from resources.
            ListViewModel = new ListViewModel<ChartInfo>(
                navigationService,
                authorizationService,
                cookiesSync, 
                urlNavigationService,
                connectivityService,
                LoadList, 
                notificationsStatusSource, 
                notificationsSource, 
                autoRefreshService,
                dbService) {
                SearchAction = Search, 
                ElementTappedAction = OnZoneTapped,
                EmptyListMessage = Resources.EmptyZoneList
            };
        }
       
        public override void ViewAppeared()
        {
            LogContext.Trace();
            base.ViewAppeared();
            ListViewModel.LoadListIfNull();
        }

        public override void ViewDisappearing()
        {
            LogContext.Trace();
            base.ViewDisappearing();
            ListViewModel.CancelListLoading();
        }

        public override void Prepare(DashboardInfo parameter)
        {
            LogContext.Trace();
            if (parameter != null)
            {
                _boardInfoId = parameter.Id;
                Title = parameter.DisplayName;
                // The URL is built from the dashboard's engagement id plus its own id.
                Url = UrlGeneratorAndParser.GenerateUrl(parameter.EngagementId, parameter.Id);
            }
        }

        public void Search(string query)
        {
            LogContext.Trace(new Log("Query='{0}'", query));
            // An empty query falls back to the tag filter, so clearing the search restores the
            // tag-filtered view.
            if (string.IsNullOrEmpty(query))
            {
                FilterListByTags();
            }
            else
            {
                // Case-insensitive substring match over the whole FullList, whatever tags are
                // selected. Charts with a null DisplayName are dropped by the == true test. For
                // example, "Sales" matches "Monthly sales".
                IEnumerable<ChartInfo> filteredList = ListViewModel.FullList.Where(
                    s => s.DisplayName?.ToLower().Contains(query.ToLower()) == true);

                filteredList = filteredList.OrderBy(arg => arg.Order);

                ListViewModel.List = new MvxObservableCollection<ChartInfo>(filteredList);
                // Next/previous neighbours are recomputed from the visible list, not the full one.
                _chartNavigationService.RefreshAssignmentNextPrevious(ListViewModel.List);
            }
        }

        public void ClearCacheForLiveCharts()
        {
            LogContext.Trace();
            try
            {
                // Only charts flagged live are cleared. Where throws ArgumentNullException on a
                // null source, and that exception is logged here rather than thrown.
                _cacheService.ClearCacheForCharts(ListViewModel.FullList
                    .Where(ci => ci.IsLive)
                    .Select(s => s.Id));
            }
            catch (ArgumentNullException ex)
            {
                LogContext.HandledException(ex);
            }
        }

        private async Task<ChartInfo[]> LoadList(bool forceRefresh, CancellationToken cancellationToken)
        {
            var charts = await _zoneSource.GetZones(_boardInfoId, true, cancellationToken).ConfigureAwait(false);

            // A forced refresh clears the cache of every chart just fetched, before the tags and
            // colours are mapped.
            if (forceRefresh)
            {
                _cacheService.ClearCacheForCharts(charts.Select(s => s.Id));
            }

            // map tags
            var tags = charts
                .Where(s => s.Tags != null)
                .SelectMany(s => s.Tags!)
                .GroupBy(s => s?.Id)
                .Select(g => new TagInfo(g.FirstOrDefault()!))
                .OrderBy(t => t.Id)
                .ToList();

            // Colours are keyed by tag id, and each distinct tag receives its colour as its
            // selection accent. The LINQ above keeps the first tag seen per Id and sorts by Id, so
            // tags {3,1} and {1,5} become 1, 3, 5.
            var tagColors = TagColorHelper.MapColorsFromConstant(tags.Select(s => s.Id));
            foreach (TagInfo tag in tags) {
                tag.Selection.AccentColor = tagColors[tag.Id];
            }

            // A new collection replaces the old one, so tag selections from an earlier load do not
            // carry over.
            TagList = new MvxObservableCollection<TagInfo>(tags);

            foreach (ChartInfo ci in charts)
            {
                ci.IconUri = new Uri(Helpers.Constants.IconsBaseUrl, ci.IconName);
                // Only a chart's first two tags set its accents. A chart with one tag gets
                // AccentColor2 null. ContainsKey guards against a tag id that has no mapped
                // colour.
                ci.AccentColor1 = ci.Tags?.Count() > 0 && tagColors.ContainsKey(ci.Tags.ElementAt(0).Id) ?
                    tagColors[ci.Tags.ElementAt(0).Id] : (AccentColors?)null;
                ci.AccentColor2 = ci.Tags?.Count() > 1 && tagColors.ContainsKey(ci.Tags.ElementAt(1).Id) ?
                    tagColors[ci.Tags.ElementAt(1).Id] : (AccentColors?)null;
            }

            // find assignments for next and previous chart and tag this ChartInfos 
            _chartNavigationService.RefreshAssignmentNextPrevious(charts);

            // Counts every fetched chart, whatever filter is applied later.
            FullListItemsCount = charts.Length;

            foreach (ChartInfo c in charts)
            {
                // Trims surrounding whitespace from each chart URL; a null URL stays null.
                c.Url = c.Url?.Trim();
            }
            return charts;
        }

        private async Task OnZoneTapped(ChartInfo zone)
        {
            LogContext.Trace(new Log("Name='{0}', Id={1}", zone.DisplayName, zone.Id));
            // The click handler is told about the chart before navigation starts.
            _zoneClickHandler.OnChartClicked(zone.Id);
            // The zone screen receives the tapped chart along with the currently filtered list,
            // whose next/previous links were refreshed above.
            await (NavigationService.Navigate<ZoneViewModel, Tuple<ChartInfo, IEnumerable<ChartInfo>>>(
                Tuple.Create(zone, (IEnumerable<ChartInfo>)ListViewModel.List))).ConfigureAwait(false);
        }

        private void OnTagTappedCommand(TagInfo? tag)
        {
            LogContext.Trace(new Log("Name='{0}', Id={1}", tag.Name, tag.Id));
            // Builds a new selection object that keeps the accent colour and flips IsSelected
            // based on the matching TagList entry. If no entry matches, the expression gives null,
            // and ?? makes it false.
            tag.Selection = new TagInfo.TagSelection {
                AccentColor = tag.Selection.AccentColor,
                IsSelected = !TagList.FirstOrDefault(s => s.Id == tag.Id)?.Selection?.IsSelected ?? false,
            };
            // While a search query is active, a tag tap changes only the selection. The search
            // results stay on screen until the query is cleared.
            if (string.IsNullOrEmpty(ListViewModel.SearchQuery))
            {
                FilterListByTags();
            } 
        }

        private void FilterListByTags()
        {
            LogContext.Trace();
            // With no tag selected, the full list is shown. Otherwise a chart stays if it carries
            // any selected tag. For example, with tags 1 and 5 selected, a chart tagged {5} stays,
            // while charts tagged {3} or with no tags are dropped.
            IEnumerable<ChartInfo> filteredList =
                !TagList.Any(s => s.Selection.IsSelected) ?
                ListViewModel.FullList :
                ListViewModel.FullList.Where(s => TagList
                    .Where(t => t.Selection.IsSelected)
                    .Any(a => s.Tags?.Count(t => t.Id == a.Id) > 0));

            filteredList = filteredList.OrderBy(arg => arg.Order);

            // Replacing List and refreshing neighbours here mirrors Search, so both filters leave
            // navigation consistent.
            ListViewModel.List = new MvxObservableCollection<ChartInfo>(filteredList);
            _chartNavigationService.RefreshAssignmentNextPrevious(ListViewModel.List);
        }

        private async Task OnSlideshowCommand()
        {
            // The slideshow gets only the charts currently visible after search or tag filtering.
            await NavigationService.Navigate<SlideshowViewModel, IEnumerable<ChartInfo>>(ListViewModel.List).ConfigureAwait(false);
        }
    }
}
