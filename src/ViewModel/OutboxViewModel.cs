/*
 * Loads one page of outbound faxes from the fax service, turns each message into a display row,
 * and keeps the paging, progress and error state that the view binds to. Every reload goes through
 * LoadPageAsync: the constructor, page buttons, previous/next, refresh, and changes to page size,
 * tab, sort or search text all call it. While a load is running, IsRunning makes any further call
 * return without loading. Before querying, the stored access token is renewed when it is expired
 * or within ten minutes of expiry. Search typing is debounced through a cancellation source that
 * the loader also cancels.
 */
using System.Collections.ObjectModel;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using velneTo.BusinessLogicLayer;
using velneTo.Services;
using velneTo.Model;
using System.Text.RegularExpressions;

namespace velneTo.ViewModel;

public partial class OutboxViewModel : BaseViewModel
{
    [ObservableProperty] private string _selectedFaxNumber = "All Fax Numbers";
    [ObservableProperty] private bool _isIndeterminate;
    [ObservableProperty] private bool _isRunning;
    [ObservableProperty] private double _progressValue;
    /// <summary>
    /// The whole collection is replaced on every load rather than edited in place, so
    /// OnSelectAllChanged only touches the rows currently shown.
    /// </summary>
    [ObservableProperty] private ObservableCollection<FaxItemViewModel> _faxItems = new();
    [ObservableProperty] private bool _selectAll;
    [ObservableProperty] private int _currentPage = 1;
    [ObservableProperty] private int _totalPages = 1;
    [ObservableProperty] private int _totalCount;
    [ObservableProperty] private int _pageSize = 5;
    [ObservableProperty] private ObservableCollection<PageNumberViewModel> _pageNumbers = new();
    /// <summary>
    /// "All" is sent to the service as a null filter; any other label is passed through as the
    /// filter value.
    /// </summary>
    [ObservableProperty] private string _selectedTab = "All";
    [ObservableProperty] private string _selectedSort = "Newest First";
    [ObservableProperty] private string _searchText = string.Empty;
    [ObservableProperty] private string _errorMessage = string.Empty;
    [ObservableProperty] private bool _hasError;
    [ObservableProperty] private bool _isEmpty;

    public List<string> FaxNumbers { get; } = new()
    {
        "All Fax Numbers",
        "+1 (555) 123-4567",
        "+1 (555) 987-6543"
    };

    public List<int> PageSizes { get; } = new() { 5, 10, 25, 50 };
    public List<string> SortOptions { get; } = new() { "Newest First", "Oldest First" };

    /// <summary>
    /// Holds only the "All" tab; SelectTab turns its label into SelectedTab, which reloads from
    /// page 1.
    /// </summary>
    public ObservableCollection<TabItemViewModel> Tabs { get; } = new()
    {
        new TabItemViewModel { Label = "All", IsSelected = true }
    };

    private readonly IFaxService _faxService;
    /// <summary>
    /// Created anew for each search keystroke; both the debounce handler and the loader cancel the
    /// previous one.
    /// </summary>
    private CancellationTokenSource? _searchCts;

    public OutboxViewModel(IFaxService faxService)
    {
        _faxService = faxService;
        // Started without awaiting; LoadPageAsync catches its own exceptions and reports them
        // through HasError and ErrorMessage.
        _ = LoadPageAsync(1);
    }

    private async Task LoadPageAsync(int page)
    {
        var logGuid = Guid.NewGuid().ToString();
        // Cancels a pending debounced search before the IsRunning check, so even a dropped call
        // prevents a second load, because every load already reads the current SearchText.
        _searchCts?.Cancel();

        // Reentrancy guard: a tab, sort or page change that arrives during a load is dropped, not
        // queued.
        if (IsRunning) return;

        HasError = false;
        IsEmpty = false;
        ErrorMessage = string.Empty;
        IsRunning = true;
        IsIndeterminate = true;
        ProgressValue = 0;

        try
        {
            // Get fresh token (refreshes if near expiry)
            var settings = SettingsService.Instance;

            // For example, a token with eight minutes left is renewed now instead of failing
            // partway through the request.
            if (settings.IsTokenExpired() || settings.TokenExpiry <= DateTimeOffset.Now.AddMinutes(10))
            {
                var tokenResult = await new Auth0Service().LoginAsync();
                if (!tokenResult.Success)
                {
                    HasError = true;
                    ErrorMessage = tokenResult.ErrorMessage ?? "Authentication failed. Please try again.";
                    FaxItems = new ObservableCollection<FaxItemViewModel>();
                    return;
                }
                
                settings.UpdateToken(tokenResult.AccessToken, tokenResult.ExpiresAt);
            }

            // Call API
            var result = await _faxService.GetFaxesAsync(page, PageSize, SelectedTab == "All" ? null : SelectedTab, SearchText.Trim(), SelectedSort);

            // no data found: empty message list and no errors
            if (result is { Messages: { Count: 0 }, Errors: null })
            {
                IsEmpty = true;
                // Rows and paging from an earlier load are cleared.
                FaxItems = new ObservableCollection<FaxItemViewModel>();
                TotalCount = 0;
                TotalPages = 1;
                CurrentPage = 1;
                BuildPageNumbers();
                return;
            }

            // Reached when Errors is non-empty. An empty, non-null Errors list with zero messages
            // skips both checks and falls through to mapping zero rows, so paging comes from the
            // returned TotalCount.
            if (result is { Errors.Count: > 0 })
            {
                HasError = true;
                // Each error is shown as its code on one line and its message on the next.
                ErrorMessage = string.Join(Environment.NewLine, result.Errors.Select(e => e.Code + "\n" + e.Message));
                FaxItems = new ObservableCollection<FaxItemViewModel>();
                return;
            }

            LoggingService.Debug("FaxRepository", logGuid, "Deserialized response, total messages: {0}", result?.Messages?.Count ?? 0);

            var mappedItems = new List<FaxItemViewModel>();
            
            foreach (var msg in result.Messages ?? new List<Model.Message>())
            {
                // Determine received date:
                // 1. CreatedAt
                // 2. Otherwise the earliest tag AddedAt
                // 3. Then ReceivedAt as extra backup
                // 4. Finally Now() if everything is null
                DateTimeOffset? receivedOffset = msg.CreatedAt
                                                 ?? msg.Tags?.Where(t => t.AddedAt.HasValue)
                                                          .OrderBy(t => t.AddedAt)
                                                          .FirstOrDefault()?.AddedAt
                                                 ?? msg.ReceivedAt;

                // A local time of 14:05:09 is shown as "02:05:09 PM" after the date. The '-'
                // replacement normalises cultures whose date separator is a dash, because "/" in a
                // custom format is culture-specific.
                var formattedReceivedDate = receivedOffset.HasValue
                    ? receivedOffset.Value.ToLocalTime()
                        .ToString("MM/dd/yyyy hh:mm:ss tt")
                        .Replace('-','/')
                    : DateTime.Now.ToString("MM/dd/yyyy 'at' hh:mm:ss tt").Replace('-','/');

                // Numbers in the form "+15551234567" become "+1 (555) 123-4567"; other numbers are
                // kept as they are. A failure tag outranks a done tag, and a message with neither
                // tag (or no tags) is "In-Progress".
                mappedItems.Add(new FaxItemViewModel
                {
                    ReceivedDate = formattedReceivedDate,
                    FromNumber   = msg.OriginatingFaxNumber ?? "NA",
                    ToNumber     = !string.IsNullOrEmpty(msg.DestinationFaxNumber)
                        ? Regex.Replace(msg.DestinationFaxNumber, @"^\+1(\d{3})(\d{3})(\d{4})$", "+1 ($1) $2-$3")
                        : "NA",
                    Status       = msg.Tags?.Any(t => string.Equals(t.Value, "FAX_DOC_FAILED", StringComparison.OrdinalIgnoreCase)
                                                      || string.Equals(t.Value, "OUTBOUND_TRANSMISSION_FAILURE", StringComparison.OrdinalIgnoreCase)) == true
                        ? "Failed"
                        : (msg.Tags?.Any(t => string.Equals(t.Value, "OUTBOUND_TRANSMISSION_DONE", StringComparison.OrdinalIgnoreCase)) == true
                            ? "Delivered"
                            : "In-Progress"),
                    Organization = msg.Sender       ?? "",
                    Subject      = msg.Subject      ?? "",
                });
            }

            LoggingService.Info("FaxRepository", logGuid, "Successfully retrieved {0} faxes", mappedItems.Count);
            
            TotalCount = Convert.ToInt32(result.TotalCount);
            // For example, 23 results at PageSize 5 give ceil(4.6) = 5 pages; 0 results still give
            // 1 page, so the pager is never empty.
            TotalPages = Math.Max(1, (int)Math.Ceiling((double)result.TotalCount!.Value / PageSize));
            // Keeps CurrentPage within 1..TotalPages even when the requested page lies past the
            // new last page.
            CurrentPage = Math.Clamp(page, 1, TotalPages);
            FaxItems = new ObservableCollection<FaxItemViewModel>(mappedItems);
            // Clearing SelectAll also runs OnSelectAllChanged over the fresh rows.
            SelectAll = false;
            BuildPageNumbers();
        }
        catch (Exception e)
        {
            HasError = true;
            ErrorMessage = e.Message;
            FaxItems = new ObservableCollection<FaxItemViewModel>();
        }
        finally
        {
            // Runs on the early returns too, so progress ends and previous/next are re-evaluated
            // after every attempt.
            IsIndeterminate = false;
            ProgressValue = 100;
            IsRunning = false;
            PreviousPageCommand.NotifyCanExecuteChanged();
            NextPageCommand.NotifyCanExecuteChanged();
        }
    }

    /// <summary>
    /// Shows the first page, the last page and one neighbour on each side of the current page. For
    /// CurrentPage 5 of 10 the set is {1,4,5,6,10}, rendered as 1 … 4 5 6 … 10. Ellipses mark each
    /// gap larger than one.
    /// </summary>
    private void BuildPageNumbers()
    {
        var items = new ObservableCollection<PageNumberViewModel>();
        const int window = 1;
        var pages = new HashSet<int> { 1, TotalPages };

        for (var i = Math.Max(1, CurrentPage - window); i <= Math.Min(TotalPages, CurrentPage + window); i++)
            pages.Add(i);

        int? prev = null;
        foreach (var p in pages.OrderBy(x => x))
        {
            if (prev.HasValue && p - prev.Value > 1)
                items.Add(new PageNumberViewModel { Label = "…", IsEllipsis = true });

            // Copied into its own local so each button's lambdas capture one fixed page number.
            var captured = p;
            items.Add(new PageNumberViewModel
            {
                Label      = p.ToString(),
                PageNumber = p,
                IsCurrent  = p == CurrentPage,
                NavigateCommand = new RelayCommand(
                    () => _ = LoadPageAsync(captured),
                    () => !IsRunning && captured != CurrentPage)
            });
            prev = p;
        }

        PageNumbers = items;
    }

    [RelayCommand(CanExecute = nameof(CanGoPrevious))]
    private async Task PreviousPage() => await LoadPageAsync(CurrentPage - 1);
    private bool CanGoPrevious() => !IsRunning && CurrentPage > 1;

    [RelayCommand(CanExecute = nameof(CanGoNext))]
    private async Task NextPage() => await LoadPageAsync(CurrentPage + 1);
    private bool CanGoNext() => !IsRunning && CurrentPage < TotalPages;

    [RelayCommand]
    private void SelectTab(TabItemViewModel tab)
    {
        foreach (var t in Tabs) t.IsSelected = false;
        tab.IsSelected = true;
        // Choosing the tab that is already selected leaves SelectedTab unchanged, so no change
        // handler fires and nothing reloads.
        SelectedTab = tab.Label;
    }

    [RelayCommand]
    private async Task Refresh() => await LoadPageAsync(CurrentPage);

    partial void OnSelectAllChanged(bool value)
    {
        foreach (var item in FaxItems) item.IsSelected = value;
    }
    
    /// <summary>
    /// Any change to the query shape restarts at page 1, because the old page number may no longer
    /// exist.
    /// </summary>
    partial void OnPageSizeChanged(int value) => _ = LoadPageAsync(1);
    partial void OnSelectedTabChanged(string value) => _ = LoadPageAsync(1);
    partial void OnSelectedSortChanged(string value) => _ = LoadPageAsync(1);
    
    partial void OnSearchTextChanged(string value)
    {
        // Debounce: each keystroke cancels the previous delay, so typing "abc" quickly triggers
        // one load, 400 ms after the last key.
        _searchCts?.Cancel();
        _searchCts = new CancellationTokenSource();
        
        var token = _searchCts.Token;
        Task.Delay(400, token).ContinueWith(t =>
        {
            if (t.IsCanceled) return;
            // The delay continues on a thread-pool thread, so the load is marshalled to the UI
            // thread before it sets bound properties.
            Application.Current.Dispatcher.Invoke(() => LoadPageAsync(1));
        }, TaskScheduler.Default);
    }
}
