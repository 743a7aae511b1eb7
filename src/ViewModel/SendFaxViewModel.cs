/*
 * Sends a fax to each number in FaxNumbers and then shows either a success panel or an error panel
 * with suggested remedies. SendFax refreshes subscriptions through the injected IFaxService and
 * reads the active outbound subscription from FaxRepository's cache. If the refresh fails, it logs
 * in again through Auth0Service, saves the new token and retries once. It then builds one request
 * per cleaned number, sends them in order and stops at the first failure. Outcomes reach the view
 * through LoadFromError or WeakReferenceMessenger messages, and StartTimer must run before
 * StopTimer, which swaps the busy panel for the completion panel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using velneTo.BusinessLogicLayer;
using velneTo.DataAcessLayer;
using velneTo.Model;
using velneTo.Services;
using velneTo.View;

namespace velneTo.ViewModel
{
    internal partial class SendFaxViewModel : BaseViewModel
    {
        
        /// <summary>
        /// Starts collapsed so the completion panel appears only once StopTimer makes it visible,
        /// and IsBusy is its opposite.
        /// </summary>
        [ObservableProperty] private Visibility _isProcessComplete = Visibility.Collapsed;
        [ObservableProperty] private Visibility _isBusy;
        /// <summary>
        /// SendFax sets progress to 0 at the start and to 100 at the end of a normal run, within
        /// the 0 to 100 range below.
        /// </summary>
        [ObservableProperty] private double _progressValue = 0;
        [ObservableProperty] private double _minimum = 0;
        [ObservableProperty] private double _maximum = 100;
        [ObservableProperty] private string _label = "Progress";
        /// <summary>
        /// Guards SendFax against being started again while a send is in progress.
        /// </summary>
        [ObservableProperty] private bool _isRunning;
        [ObservableProperty] private bool _isIndeterminate;
        /// <summary>
        /// Null or empty entries are skipped when sending, and LoadFromError copies the first entry
        /// into FaxNumber.
        /// </summary>
        [ObservableProperty] private List<string>? _faxNumbers;

        /// <summary>
        /// Setting ConfirmationNumber also raises a change for HasConfirmationNumber, so bindings
        /// on the derived flag refresh.
        /// </summary>
        [ObservableProperty]
        
        [NotifyPropertyChangedFor(nameof(HasConfirmationNumber))]
        private string? _confirmationNumber;
        
        [ObservableProperty] private string? _recipientName;
        [ObservableProperty] private string? _faxNumber;

        /// <summary>
        /// Setting ErrorMessage also raises a change for HasErrorMessage.
        /// </summary>
        [ObservableProperty]
        
        [NotifyPropertyChangedFor(nameof(HasErrorMessage))]
        private string? _errorMessage;
        
        /// <summary>
        /// LoadFromError replaces the contents in place, and the collection itself is never
        /// reassigned in this class.
        /// </summary>
        [ObservableProperty] private ObservableCollection<string> _possibleSolutions = new();
        
        [ObservableProperty] private string _statusMessage = string.Empty;
        [ObservableProperty] private bool _isError;

        /// <summary>
        /// A message made only of whitespace counts as no message.
        /// </summary>
        public bool HasErrorMessage => !string.IsNullOrWhiteSpace(ErrorMessage);
        public bool HasPossibleSolutions => PossibleSolutions.Count > 0;

        public bool HasConfirmationNumber => !string.IsNullOrWhiteSpace(ConfirmationNumber);
        public event Action? RetryRequested;
        public event Action? CancelRequested;

        /// <summary>
        /// Each StartTimer call creates this timer anew, and StopTimer dereferences it, so it is
        /// null until StartTimer has run.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer _timer;
        int _seconds = 0;

        // FOR DI
        private IFaxService _faxService;
        public SendFaxViewModel(IFaxService faxService)
        {
            _faxService = faxService;
            // HasPossibleSolutions is computed from Count, so without this handler a Clear or Add
            // would not refresh bindings on it.
            PossibleSolutions.CollectionChanged += (_, _) => OnPropertyChanged(nameof(HasPossibleSolutions));
        }

        /// <summary>
        /// As an async void method, no caller can await it or see its exceptions, which is why the
        /// whole body sits inside try/catch.
        /// </summary>
        public async void SendFax()
        {
            try
            {

                // A second call while IsRunning is true returns at once and leaves all state
                // untouched.
                if (IsRunning)
                {
                    return;
                }

                // The timer is started first so that every later StopTimer call, on any exit path,
                // has a timer to stop.
                StartTimer();

                IsProcessComplete = Visibility.Collapsed;
                IsBusy = Visibility.Visible;
                IsRunning = true;
                ProgressValue = 0;
                var cts = new CancellationTokenSource();
                var token = cts.Token;

                // Resolves the recipient view model from the application's service provider, and
                // the cover page settings are read from it.
                var recipientInfo = (RecipientViewModel)App.Current.Locator.ServiceProvider.GetService(typeof(RecipientViewModel));

                // Check that recipient info is available
                if (recipientInfo == null)
                    return;

                // Progress is indeterminate while subscriptions load and faxes send, because no
                // per-step progress is reported.
                IsIndeterminate = true;

                // A false result is treated as an expired or invalid login and leads into the
                // re-login branch below.
                var subscriptionsRetrieved = await _faxService.GetSubscriptionsAsync();

                // This is read from the cache after the refresh above. It is looked up again after
                // a re-login.
                var subscriptionId = (FaxRepository.CachedSubscriptions)?.FirstOrDefault(s =>
                    string.Equals(s.Status, "ACTIVE", StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(s.SubscriptionType, "FAX_OUTBOUND", StringComparison.OrdinalIgnoreCase))?.SubscriptionId;

                // The re-login path makes one interactive login, saves the new token and retries
                // the subscription fetch once.
                if (!subscriptionsRetrieved)
                {
                    var auth0Service = new Auth0Service();
                    var loginResult = await auth0Service.LoginAsync();

                    // When login fails, the send ends with an authentication error, and a null
                    // login error message falls back to generic text.
                    if (!loginResult.Success)
                    {
                        LoadFromError(new SendFaxErrorResponse
                        {
                            StatusMessage = "Authentication failed",
                            ErrorDetail = loginResult.ErrorMessage ?? "Unable to re-authenticate. Please try again.",
                            PossibleSolutions = new List<string>
                            {
                                "Log out and sign in again",
                                "Check your internet connection"
                            }
                        });
                        // Each early exit resets IsRunning and IsIndeterminate and calls
                        // StopTimer, so a later SendFax call is not blocked and the completion
                        // panel shows.
                        IsRunning = false;
                        IsIndeterminate = false;
                        StopTimer();
                        return;
                    }

                    // Update persisted token
                    SettingsService.Instance.UpdateToken(loginResult.AccessToken, loginResult.ExpiresAt);

                    // Retry getting subscriptions with new token
                    subscriptionsRetrieved = await _faxService.GetSubscriptionsAsync();

                    // A second failure after a successful login ends the send with no further
                    // retries.
                    if (!subscriptionsRetrieved)
                    {
                        LoadFromError(new SendFaxErrorResponse
                        {
                            StatusMessage = "Failed to load subscriptions",
                            ErrorDetail = "Could not retrieve subscription information after re-authentication.",
                            PossibleSolutions = new List<string>
                            {
                                "Contact support",
                                "Try again later"
                            }
                        });
                        IsRunning = false;
                        IsIndeterminate = false;
                        StopTimer();
                        return;
                    }

                    // Pick the active outbound subscription again
                    subscriptionId = (FaxRepository.CachedSubscriptions)?.FirstOrDefault(s =>
                        string.Equals(s.Status, "ACTIVE", StringComparison.OrdinalIgnoreCase) &&
                        string.Equals(s.SubscriptionType, "FAX_OUTBOUND", StringComparison.OrdinalIgnoreCase))?.SubscriptionId;
                }

                
                
                // If FaxNumbers is null or holds only empty entries, the loop runs zero times and
                // sendFaxResult stays null, which leads to the "No fax number" error below.
                var faxNumbers = FaxNumbers?.Where(n => !string.IsNullOrEmpty(n)).ToList();
                SendFaxResult sendFaxResult = null;
                foreach (var faxNumber in faxNumbers ?? new List<string>())
                {
                    // Removes every non-digit except a plus at the very start: "+1 (555) 010-2000"
                    // becomes "+15550102000", while in "1-800+5" the inner plus is also removed,
                    // giving "18005".
                    var cleanFaxNumber = Regex.Replace(faxNumber ?? "", @"(?!^\+)\D", "");
                    // The cover page flag is sent as the string "true" or "false", and the cleaned
                    // number is used both as the destination and as the recipient's number.
                    var metadata = new Metadata
                    {
                        CoverPageEnabled = recipientInfo!.IncludeCoverPage ? "true" : "false",
                        ServiceKey = "FAX_SERVICE",
                        Direction = "outbound",
                        DestinationFaxNumber = cleanFaxNumber,
                        Recipient = new Recipient
                        {
                            Name = string.Empty,
                            Company = string.Empty,
                            FaxNumber = cleanFaxNumber
                        },
                    
                        
                    };

                    // Every request carries the same workflow tag and one TIFF artifact entry, so
                    // only the number differs between iterations.
                    var sendFaxRequest = new SendFaxRequestModel
                    {
                        SubscriptionId = subscriptionId,
                        Metadata = metadata,
                        Tags = new List<Tag>
                        {
                            new()
                            {
                                Value = "MessageType:OUTBOUND_FAX",
                                AddedBy = "Print-Driver",
                                TagType = "WORKFLOW"
                            }
                        },
                        Artifacts = new List<Artifact>
                        {
                            new()
                            {
                                Name = "InProcess.tif",
                                MimeType = "application/tif",
                                Extension = "tif",
                                ArtifactType = "ORIGINAL_INBOUND",
                            }
                        }
                    };

                // The cover page comes from the recipient view model and is the same for every
                // number, and SelectedTemplate must be set whenever the cover page is on, since
                // its Title is read directly.
                if (recipientInfo.IncludeCoverPage)
                {
                    // Date is the current UTC time in ISO 8601 form with milliseconds and a
                    // trailing Z, and the cover fax number is cleaned with the same regex as the
                    // destination.
                    sendFaxRequest.Metadata.CoverPage = new CoverPage
                    {
                        
                        Enabled = true,
                        Template = recipientInfo.SelectedTemplate.Title.ToUpper(),
                        FaxNo = Regex.Replace(recipientInfo.FaxNumber ?? "", @"(?!^\+)\D", "") ?? string.Empty,
                        From = recipientInfo.From ?? string.Empty,
                        Date = DateTimeOffset.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'"),
                        Subject = recipientInfo.Subject ?? string.Empty,
                        Message = recipientInfo.Message ?? string.Empty,
                        To = recipientInfo.To ?? string.Empty,
                        Company = recipientInfo.Company ?? string.Empty,
                        
                        CustomVars = new CustomVars
                        {
                            Email = string.Empty,
                            BillCode = string.Empty,
                            AddressZip = string.Empty,
                            AddressCity = string.Empty,
                            PhoneNumber = string.Empty,
                            AddressLine1 = string.Empty,
                            AddressLine2 = string.Empty,
                            AddressState = string.Empty,
                            AddressMailCode = string.Empty,
                            AddressMailRegion = string.Empty,
                            SenderAddressCountry = string.Empty
                        }
                    };
                }
                
                    // Sends run one after another, and on the first failure the loop breaks,
                    // leaving later numbers unsent and sendFaxResult holding the failed result.
                    sendFaxResult = await _faxService.SendFaxAsync(sendFaxRequest);

                    if (!sendFaxResult.IsSuccess)
                        break;
                }

                // Because the loop breaks on failure, a successful last result means every
                // non-empty number was sent.
                if (sendFaxResult?.IsSuccess == true)
                {
                    StatusMessage = "Fax sent successfully.";
                    // Broadcasts true as the end-of-process result to any listener.
                    WeakReferenceMessenger.Default.Send(new SendingFaxProcessEndMessage(true));
                }
                else
                    LoadFromError(sendFaxResult?.Error ?? new SendFaxErrorResponse
                    {
                        StatusMessage = "Failed",
                        ErrorDetail = "No fax number to send to.",
                        PossibleSolutions = new List<string> { "Add a recipient and try again" }
                    });
                
                // Reached after success or a reported error; either way progress is forced to 100
                // and the panels are swapped.
                IsRunning = false;
                IsIndeterminate = false;
                ProgressValue = 100;
                StopTimer();
            }
            catch (Exception e)
            {
                // A fresh GUID serves as the request id for the log entry, and the error panel
                // then shows the exception message with no suggested solutions.
                LoggingService.Error(nameof(SendFaxViewModel), Guid.NewGuid().ToString(), e, "Error sending fax");
                LoadFromError(new SendFaxErrorResponse
                {
                    StatusMessage = "Failed- Unexpected error occurred.",
                    ErrorDetail = e.Message,
                    PossibleSolutions = new List<string>()
                });
                IsRunning = false;
                IsIndeterminate = false;
                StopTimer();
            }

        }


        /// <summary>
        /// Creates a new DispatcherTimer on each call, and it ticks once a second on the UI thread.
        /// </summary>
        private void StartTimer()
        {
            _timer = new System.Windows.Threading.DispatcherTimer();
            _timer.Interval = TimeSpan.FromSeconds(1);
            _timer.Tick += Timer_Tick;
            _timer.Start();
        }
        
        private void Timer_Tick(object? sender, EventArgs e)
        {
        }

        /// <summary>
        /// Swaps the busy panel for the completion panel. Every path through SendFax that gets
        /// here has called StartTimer first, so _timer is set here.
        /// </summary>
        private void StopTimer()
        {
            IsProcessComplete = Visibility.Visible;
            IsBusy = Visibility.Collapsed;
            // Writes the backing field, which raises no change notification; SendFax has already
            // set IsRunning through the property on every path that gets here.
            _isRunning = false;
            _timer.Stop();
        }




         

        [RelayCommand]
        private void NavigateToSent()
        {
            // The GUID ties a logged failure to this one navigation attempt.
            var req = Guid.NewGuid().ToString();
            try
            {
                WeakReferenceMessenger.Default.Send(new NavigateToSentPage(null));
            }
            catch (Exception ex)
            {
                LoggingService.Error("SendFaxViewModel", req, ex.Message);
            }
        }

        /// <summary>
        /// FaxNumber is taken from the first entry of FaxNumbers rather than from the response, and
        /// is empty when there are no numbers. IsError is set to true here and never reset in this
        /// class.
        /// </summary>
        public void LoadFromError(SendFaxErrorResponse errorResponse)
        {
            ConfirmationNumber = errorResponse.ConfirmationNumber;
            RecipientName = errorResponse.RecipientName;
            FaxNumber = FaxNumbers?.FirstOrDefault() ?? string.Empty;
            StatusMessage = errorResponse.StatusMessage;
            ErrorMessage = errorResponse.ErrorDetail;
            IsError = true;

            // The response's PossibleSolutions must not be null, since it is enumerated directly.
            // Clear and each Add raise CollectionChanged, which keeps HasPossibleSolutions
            // current.
            PossibleSolutions.Clear();
            foreach (var solution in errorResponse.PossibleSolutions)
            {
                PossibleSolutions.Add(solution);
            }
        }

        /// <summary>
        /// Reports false as the end-of-process result and then navigates back to the recipient
        /// page. Any exception is shown inline with an empty list of solutions.
        /// </summary>
        [RelayCommand]
        private async Task RetrySend()
        {
            try
            {
                WeakReferenceMessenger.Default.Send(new SendingFaxProcessEndMessage(false));
                WeakReferenceMessenger.Default.Send(new NavigateToRecipientPage(null));
            }
            catch (Exception e)
            {
                IsError = true;
                StatusMessage = "Failed- Unexpected error occurred.";
                ErrorMessage = e.Message;
                PossibleSolutions.Clear();
            }
        }
        
        /// <summary>
        /// Reports null as the end-of-process result, meaning neither success nor failure, then
        /// navigates to the sent page. Exceptions are rethrown to the command.
        /// </summary>
        [RelayCommand]
        public void Cancel()
        {
            try
            {
                WeakReferenceMessenger.Default.Send(new SendingFaxProcessEndMessage(null));
                WeakReferenceMessenger.Default.Send(new NavigateToSentPage(null));
            }
            catch (Exception e)
            {
                throw;
            }
        }

        /// <summary>
        /// Raises CloseRequested for whichever view has subscribed to it.
        /// </summary>
        [RelayCommand]
        private void Close()
        {
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler? CloseRequested;
   
    }
}
