/*
 * Backs a fax recipient form: it collects recipients with a country dial code, validates the phone
 * entry, holds optional cover-page fields, and lists cover-page HTML templates found on disk.
 * Fields are toolkit observable properties, so their setters raise change notifications. Computed
 * flags such as HasRecipients and CoverPageEnable are raised by hand after each Add, Remove or
 * Clear on Recipients, because changing the collection's contents does not touch the property
 * itself. SendConfirmation runs AddRecipient first, then checks the recipients and cover-page
 * fields before sending a navigation message. Cleanup resets all of this on the UI thread and can
 * empty the print folder.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using velneTo.BusinessLogicLayer;
using velneTo.DataAcessLayer;
using velneTo.Model;
using velneTo.Services;
using velneTo.View;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;

namespace velneTo.ViewModel
{
    public partial class RecipientViewModel : BaseViewModel
    {
        /// <summary>
        /// Fixed list built in the constructor. Some dial codes repeat (+1, +7), so a choice is
        /// held as the CountryCode object, not by its dial code.
        /// </summary>
        public ObservableCollection<CountryCode> CountryCodes { get; }

        [ObservableProperty]
        private string? _firstName;

        [ObservableProperty]
        private string? _lastName;

        [ObservableProperty]
        private string? _phoneNumber;

        /// <summary>
        /// Switch for showing error messages. It is set from PhoneNumberError,
        /// InvalidPhoneNumberError, RecipientError or the cover-page check, depending on which path
        /// last ran.
        /// </summary>
        [ObservableProperty]
        private bool _showValidationErrors;

        [ObservableProperty]
        private bool _firstNameError;

        /// <summary>
        /// Set by AddRecipient only when the list is empty and the phone field is blank. It is
        /// cleared as soon as non-blank text is typed.
        /// </summary>
        [ObservableProperty]
        private bool _phoneNumberError;

        /// <summary>
        /// Set only by SendConfirmation, and only when the recipient list is null or empty at that
        /// point.
        /// </summary>
        [ObservableProperty]
        private bool _recipientError;

        /// <summary>
        /// Changing this re-raises IsCoverPageInfoReady. It is also forced to false whenever
        /// CoverPageEnable is read while there are two or more recipients.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsCoverPageInfoReady))]
        private bool _includeCoverPage;
        /// <summary>
        /// Reading this getter has a side effect: with two or more recipients it sets
        /// IncludeCoverPage to false before returning false, so a cover page can only stay on for
        /// zero or one recipient. For example, after a second Add, the OnPropertyChanged for this
        /// property makes bindings read it, and that read switches the cover page off.
        /// </summary>
        public bool CoverPageEnable
        {
            get
            {
                if (Recipients != null && Recipients.Count > 1)
                {
                    IncludeCoverPage = false;

                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// True when no cover page is wanted. Otherwise From, Subject, To and FaxNumber must all be
        /// non-empty, and each of those fields notifies this property when it changes.
        /// </summary>
        public bool IsCoverPageInfoReady
        {
            get
            {
                if (!IncludeCoverPage)
                {
                    return true;
                }
                return IncludeCoverPage
                    && !string.IsNullOrEmpty(From)
                    && !string.IsNullOrEmpty(Subject)
                    && !string.IsNullOrEmpty(To)
                    && !string.IsNullOrEmpty(FaxNumber);
            }
        }

        /// <summary>
        /// Used by SendConfirmation to block navigation. Unlike IsCoverPageInfoReady it does not
        /// require Subject, so a cover page with an empty Subject passes here. It has no generated
        /// notification and is raised by hand in SendConfirmation.
        /// </summary>
        public bool CoverPageValidationError =>
            IncludeCoverPage && (string.IsNullOrEmpty(From) || string.IsNullOrEmpty(To) || string.IsNullOrEmpty(FaxNumber));

        /// <summary>
        /// Dereferences Recipients, which the constructor sets before anything can read this.
        /// </summary>
        public bool HasRecipients => Recipients.Count > 0;

        /// <summary>
        /// Currently selected country code.
        /// </summary>
        [ObservableProperty]
        private CountryCode selectedCountryCode;

        /// <summary>
        /// Starts on "Contacts" and is changed only through SelectTabCommand.
        /// </summary>
        [ObservableProperty]
        private string selectedTab = "Contacts";

        /// <summary>
        /// Filled from the HTML files on disk by GetCoverpageTemplates during construction.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<CoverpageTemplate> _templates;

        /// <summary>
        /// Set without notification while the templates load, and afterwards through
        /// SelectTemplate, which also keeps the IsSelected flags so one template is marked.
        /// </summary>
        [ObservableProperty]
        private CoverpageTemplate _selectedTemplate;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsCoverPageInfoReady))]
        private string? _from;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsCoverPageInfoReady))]
        private string? _subject;

        [ObservableProperty]
        private string? _company;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsCoverPageInfoReady))]
        private string? _to;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsCoverPageInfoReady))]
        private string? _faxNumber;

        /// <summary>
        /// Set by AddRecipient when a non-empty entry is shorter than 14 characters, and cleared
        /// there when the field is empty.
        /// </summary>
        [ObservableProperty]
        private bool _invalidPhoneNumberError;

        [ObservableProperty]
        private string? _message;

        private readonly IFaxService _faxService;

        /// <summary>
        /// The NotifyPropertyChangedFor attributes fire only when the whole collection is replaced.
        /// Add, Remove and Clear leave the property unchanged, so those call sites raise
        /// HasRecipients and CoverPageEnable themselves.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(HasRecipients))]
        [NotifyPropertyChangedFor(nameof(CoverPageEnable))]
        private ObservableCollection<Recipient>? _recipients;

        public RecipientViewModel(IFaxService faxService)
        {
            // Runs first and touches the disk: it creates the cover-page folder if it is absent
            // and loads Templates before any other state is set.
            GetCoverpageTemplates();

            _faxService = faxService;
            // Must be assigned before anything reads HasRecipients or CoverPageEnable, since both
            // dereference it.
            Recipients = new ObservableCollection<Recipient>();

            CountryCodes = new ObservableCollection<CountryCode>
        {
            new CountryCode { Name = "United States", DialCode = "+1", Code = "us" },
 new CountryCode { Name = "Afghanistan", DialCode = "+93", Code = "af" },
 new CountryCode { Name = "Albania", DialCode = "+355", Code = "al" },
 new CountryCode { Name = "Algeria", DialCode = "+213", Code = "dz" },
 new CountryCode { Name = "Andorra", DialCode = "+376", Code = "ad" },
 new CountryCode { Name = "Angola", DialCode = "+244", Code = "ao" },
 new CountryCode { Name = "Argentina", DialCode = "+54", Code = "ar" },
 new CountryCode { Name = "Armenia", DialCode = "+374", Code = "am" },
 new CountryCode { Name = "Australia", DialCode = "+61", Code = "au" },
 new CountryCode { Name = "Austria", DialCode = "+43", Code = "at" },
 new CountryCode { Name = "Azerbaijan", DialCode = "+994", Code = "az" },
 new CountryCode { Name = "Bahamas", DialCode = "+1", Code = "bs" },
 new CountryCode { Name = "Bahrain", DialCode = "+973", Code = "bh" },
 new CountryCode { Name = "Bangladesh", DialCode = "+880", Code = "bd" },
 new CountryCode { Name = "Belarus", DialCode = "+375", Code = "by" },
 new CountryCode { Name = "Belgium", DialCode = "+32", Code = "be" },
 new CountryCode { Name = "Belize", DialCode = "+501", Code = "bz" },
 new CountryCode { Name = "Benin", DialCode = "+229", Code = "bj" },
 new CountryCode { Name = "Bhutan", DialCode = "+975", Code = "bt" },
 new CountryCode { Name = "Bolivia", DialCode = "+591", Code = "bo" },
 new CountryCode { Name = "Bosnia and Herzegovina", DialCode = "+387", Code = "ba" },
 new CountryCode { Name = "Botswana", DialCode = "+267", Code = "bw" },
 new CountryCode { Name = "Brazil", DialCode = "+55", Code = "br" },
 new CountryCode { Name = "Brunei", DialCode = "+673", Code = "bn" },
 new CountryCode { Name = "Bulgaria", DialCode = "+359", Code = "bg" },
 new CountryCode { Name = "Burkina Faso", DialCode = "+226", Code = "bf" },
 new CountryCode { Name = "Burundi", DialCode = "+257", Code = "bi" },
 new CountryCode { Name = "Cambodia", DialCode = "+855", Code = "kh" },
 new CountryCode { Name = "Cameroon", DialCode = "+237", Code = "cm" },
 new CountryCode { Name = "Canada", DialCode = "+1", Code = "ca" },
 new CountryCode { Name = "Chile", DialCode = "+56", Code = "cl" },
 new CountryCode { Name = "China", DialCode = "+86", Code = "cn" },
 new CountryCode { Name = "Colombia", DialCode = "+57", Code = "co" },
 new CountryCode { Name = "Costa Rica", DialCode = "+506", Code = "cr" },
 new CountryCode { Name = "Croatia", DialCode = "+385", Code = "hr" },
 new CountryCode { Name = "Cuba", DialCode = "+53", Code = "cu" },
 new CountryCode { Name = "Cyprus", DialCode = "+357", Code = "cy" },
 new CountryCode { Name = "Czech Republic", DialCode = "+420", Code = "cz" },
 new CountryCode { Name = "Denmark", DialCode = "+45", Code = "dk" },
 new CountryCode { Name = "Dominican Republic", DialCode = "+1", Code = "do" },
 new CountryCode { Name = "Ecuador", DialCode = "+593", Code = "ec" },
 new CountryCode { Name = "Egypt", DialCode = "+20", Code = "eg" },
 new CountryCode { Name = "El Salvador", DialCode = "+503", Code = "sv" },
 new CountryCode { Name = "Estonia", DialCode = "+372", Code = "ee" },
 new CountryCode { Name = "Ethiopia", DialCode = "+251", Code = "et" },
 new CountryCode { Name = "Finland", DialCode = "+358", Code = "fi" },
 new CountryCode { Name = "France", DialCode = "+33", Code = "fr" },
 new CountryCode { Name = "Georgia", DialCode = "+995", Code = "ge" },
 new CountryCode { Name = "Germany", DialCode = "+49", Code = "de" },
 new CountryCode { Name = "Ghana", DialCode = "+233", Code = "gh" },
 new CountryCode { Name = "Greece", DialCode = "+30", Code = "gr" },
 new CountryCode { Name = "Guatemala", DialCode = "+502", Code = "gt" },
 new CountryCode { Name = "Haiti", DialCode = "+509", Code = "ht" },
 new CountryCode { Name = "Honduras", DialCode = "+504", Code = "hn" },
 new CountryCode { Name = "Hong Kong", DialCode = "+852", Code = "hk" },
 new CountryCode { Name = "Hungary", DialCode = "+36", Code = "hu" },
 new CountryCode { Name = "Iceland", DialCode = "+354", Code = "is" },
 new CountryCode { Name = "India", DialCode = "+91", Code = "in" },
 new CountryCode { Name = "Indonesia", DialCode = "+62", Code = "id" },
 new CountryCode { Name = "Iran", DialCode = "+98", Code = "ir" },
 new CountryCode { Name = "Iraq", DialCode = "+964", Code = "iq" },
 new CountryCode { Name = "Ireland", DialCode = "+353", Code = "ie" },
 new CountryCode { Name = "Israel", DialCode = "+972", Code = "il" },
 new CountryCode { Name = "Italy", DialCode = "+39", Code = "it" },
 new CountryCode { Name = "Japan", DialCode = "+81", Code = "jp" },
 new CountryCode { Name = "Jordan", DialCode = "+962", Code = "jo" },
 new CountryCode { Name = "Kazakhstan", DialCode = "+7", Code = "kz" },
 new CountryCode { Name = "Kenya", DialCode = "+254", Code = "ke" },
 new CountryCode { Name = "Kuwait", DialCode = "+965", Code = "kw" },
 new CountryCode { Name = "Kyrgyzstan", DialCode = "+996", Code = "kg" },
 new CountryCode { Name = "Laos", DialCode = "+856", Code = "la" },
 new CountryCode { Name = "Latvia", DialCode = "+371", Code = "lv" },
 new CountryCode { Name = "Lebanon", DialCode = "+961", Code = "lb" },
 new CountryCode { Name = "Lithuania", DialCode = "+370", Code = "lt" },
 new CountryCode { Name = "Luxembourg", DialCode = "+352", Code = "lu" },
 new CountryCode { Name = "Malaysia", DialCode = "+60", Code = "my" },
 new CountryCode { Name = "Maldives", DialCode = "+960", Code = "mv" },
 new CountryCode { Name = "Mexico", DialCode = "+52", Code = "mx" },
 new CountryCode { Name = "Mongolia", DialCode = "+976", Code = "mn" },
 new CountryCode { Name = "Morocco", DialCode = "+212", Code = "ma" },
 new CountryCode { Name = "Myanmar", DialCode = "+95", Code = "mm" },
 new CountryCode { Name = "Nepal", DialCode = "+977", Code = "np" },
 new CountryCode { Name = "Netherlands", DialCode = "+31", Code = "nl" },
 new CountryCode { Name = "New Zealand", DialCode = "+64", Code = "nz" },
 new CountryCode { Name = "Nigeria", DialCode = "+234", Code = "ng" },
 new CountryCode { Name = "North Korea", DialCode = "+850", Code = "kp" },
 new CountryCode { Name = "Norway", DialCode = "+47", Code = "no" },
 new CountryCode { Name = "Oman", DialCode = "+968", Code = "om" },
 new CountryCode { Name = "Pakistan", DialCode = "+92", Code = "pk" },
 new CountryCode { Name = "Panama", DialCode = "+507", Code = "pa" },
 new CountryCode { Name = "Peru", DialCode = "+51", Code = "pe" },
 new CountryCode { Name = "Philippines", DialCode = "+63", Code = "ph" },
 new CountryCode { Name = "Poland", DialCode = "+48", Code = "pl" },
 new CountryCode { Name = "Portugal", DialCode = "+351", Code = "pt" },
 new CountryCode { Name = "Qatar", DialCode = "+974", Code = "qa" },
 new CountryCode { Name = "Romania", DialCode = "+40", Code = "ro" },
 new CountryCode { Name = "Russia", DialCode = "+7", Code = "ru" },
 new CountryCode { Name = "Saudi Arabia", DialCode = "+966", Code = "sa" },
 new CountryCode { Name = "Singapore", DialCode = "+65", Code = "sg" },
 new CountryCode { Name = "South Africa", DialCode = "+27", Code = "za" },
 new CountryCode { Name = "South Korea", DialCode = "+82", Code = "kr" },
 new CountryCode { Name = "Spain", DialCode = "+34", Code = "es" },
 new CountryCode { Name = "Sri Lanka", DialCode = "+94", Code = "lk" },
 new CountryCode { Name = "Sweden", DialCode = "+46", Code = "se" },
 new CountryCode { Name = "Switzerland", DialCode = "+41", Code = "ch" },
 new CountryCode { Name = "Taiwan", DialCode = "+886", Code = "tw" },
 new CountryCode { Name = "Thailand", DialCode = "+66", Code = "th" },
 new CountryCode { Name = "Turkey", DialCode = "+90", Code = "tr" },
 new CountryCode { Name = "Ukraine", DialCode = "+380", Code = "ua" },
 new CountryCode { Name = "United Arab Emirates", DialCode = "+971", Code = "ae" },
 new CountryCode { Name = "United Kingdom", DialCode = "+44", Code = "gb" },
 new CountryCode { Name = "Uruguay", DialCode = "+598", Code = "uy" },
 new CountryCode { Name = "Uzbekistan", DialCode = "+998", Code = "uz" },
 new CountryCode { Name = "Venezuela", DialCode = "+58", Code = "ve" },
 new CountryCode { Name = "Vietnam", DialCode = "+84", Code = "vn" },
 new CountryCode { Name = "Yemen", DialCode = "+967", Code = "ye" },
 new CountryCode { Name = "Zambia", DialCode = "+260", Code = "zm" },
 new CountryCode { Name = "Zimbabwe", DialCode = "+263", Code = "zw" }
        };

            // Defaults the selection to the first entry in the list above.
            SelectedCountryCode = CountryCodes.First();
        }

        [RelayCommand]
        private void PreviewCoverpage()
        {
            // A fresh id per call, passed to the logger so the error line can be matched to this
            // attempt.
            var correlationId = Guid.NewGuid().ToString();
            try
            {
                // Falls back to the first template when none is chosen. If Templates is empty,
                // SelectTemplate ignores the null and SelectedTemplate stays null; the exception
                // from the next line is then logged below and no preview opens.
                if (SelectedTemplate == null)
                {
                    this.SelectTemplate(Templates.FirstOrDefault());
                }
                var previewCoverpageView = new PreviewCoverpageView(SelectedTemplate.FilePath);
                // ShowDialog blocks this command until the preview window is closed.
                previewCoverpageView.ShowDialog();
            }
            catch (Exception ex)
            {
                LoggingService.Error(nameof(RecipientViewModel), correlationId, ex.Message);
            }
        }

        [RelayCommand]
        private void SelectTab(string tabName)
        {
            SelectedTab = tabName;
        }

        /// <summary>
        /// Adds the new recipient.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanAddRecipient))]
        private void AddRecipient()
        {
            var correlationId = Guid.NewGuid().ToString();
            try
            {
                // A blank entry is an error only while the list is empty. Once at least one
                // recipient exists, a blank field is accepted, so SendConfirmation can go on with
                // the existing list.
                PhoneNumberError = (Recipients.Count() == 0) &&
                                   (string.IsNullOrEmpty(PhoneNumber) || string.IsNullOrWhiteSpace(PhoneNumber));

                ShowValidationErrors = PhoneNumberError;
                if (ShowValidationErrors) return;

                // A whitespace-only entry reaches this branch when recipients already exist. It is
                // not empty, so it goes on to the length check, and it fails that check unless it
                // has 14 or more characters.
                if (!string.IsNullOrEmpty(PhoneNumber))
                {
                    // Length is counted on the raw text, formatting characters included. For
                    // example, a 10-character entry sets the error and returns without adding
                    // anything, while a 14-character entry passes.
                    InvalidPhoneNumberError = PhoneNumber.Length < 14;
                    ShowValidationErrors = InvalidPhoneNumberError;
                    if (ShowValidationErrors) return;

                    // The current form values are copied in. Only the phone field is reset
                    // afterwards, so the name and company carry over to the next entry.
                    var newRecipient = new Recipient
                    {
                        FirstName = FirstName,
                        LastName = LastName,
                        Company = Company,
                        PhoneNumber = PhoneNumber,
                        CountryCode = SelectedCountryCode
                    };

                    Recipients.Add(newRecipient);

                    // Reset form
                    PhoneNumber = string.Empty;

                    // Raised by hand because Add does not replace the collection. Raising
                    // CoverPageEnable also makes bindings re-read it, which can switch
                    // IncludeCoverPage off.
                    OnPropertyChanged(nameof(HasRecipients));
                    OnPropertyChanged(nameof(CoverPageEnable));
                }
                else
                {
                    // With an empty field and existing recipients nothing is added, and the length
                    // error is cleared so that an old value does not block SendConfirmation.
                    InvalidPhoneNumberError = false;
                }
            }
            catch (Exception ex)
            {
                LoggingService.Error(nameof(RecipientViewModel), correlationId, ex.Message);
            }
        }

        /// <summary>
        /// Always true, so the add command is never disabled; all validation happens inside
        /// AddRecipient.
        /// </summary>
        private bool CanAddRecipient()
        {
            return true;
        }

        [RelayCommand]
        private void RemoveRecipient(Recipient recipient)
        {
            var correlationId = Guid.NewGuid().ToString();
            try
            {
                // A null parameter is ignored. Removing an item that is not in the list leaves the
                // list unchanged but still raises both notifications.
                if (recipient != null)
                {
                    Recipients.Remove(recipient);
                    // Dropping back to one recipient makes CoverPageEnable true again, but it does
                    // not turn IncludeCoverPage back on.
                    OnPropertyChanged(nameof(HasRecipients));
                    OnPropertyChanged(nameof(CoverPageEnable));
                }
            }
            catch (Exception ex)
            {
                LoggingService.Error(nameof(RecipientViewModel), correlationId, ex.Message);
            }
        }

        [RelayCommand]
        private void SendConfirmation()
        {
            var correlationId = Guid.NewGuid().ToString();
            try
            {
                // Whatever is typed in the phone field is added as a recipient first, so pressing
                // send with a number typed in counts it without a separate add step.
                AddRecipient();
                // Stops on either phone error set by the call above; ShowValidationErrors was
                // already set there.
                if (PhoneNumberError || InvalidPhoneNumberError)
                {
                    return;
                }

                if (Recipients == null || Recipients.Count == 0)
                {
                    RecipientError = true;
                    ShowValidationErrors = true;
                    return;
                }

                // Clears the recipient and phone flags so that only the cover-page message shows.
                // It then raises CoverPageValidationError by hand, because that value is computed
                // and has no generated notification.
                if (CoverPageValidationError)
                {
                    RecipientError = false;
                    PhoneNumberError = false;
                    OnPropertyChanged(nameof(CoverPageValidationError));
                    ShowValidationErrors = true;
                    return;
                }

                if (InvalidPhoneNumberError)
                {
                    ShowValidationErrors = true;
                    return;
                }

                // All checks have passed at this point, so the errors are hidden before the page
                // changes.
                RecipientError = false;
                ShowValidationErrors = false;

                // Send navigation message
                WeakReferenceMessenger.Default.Send(new NavigateToConfirmationPage(null));

                return;
            }
            catch (Exception ex)
            {
                LoggingService.Error(nameof(RecipientViewModel), correlationId, ex.Message);
            }
        }

        [RelayCommand]
        private void SelectTemplate(CoverpageTemplate template)
        {
            var correlationId = Guid.NewGuid().ToString();
            try
            {
                // A null template, such as FirstOrDefault on an empty list, is ignored and the
                // current selection is kept.
                if (template == null)
                {
                    return;
                }
                // Clears every flag first so only one template ends up marked, even when the same
                // template is picked again.
                foreach (var t in Templates)
                    t.IsSelected = false;

                template.IsSelected = true;
                SelectedTemplate = template;

                // Raised again after the setter. The generated setter skips notification when the
                // same template is selected again, so this line makes bindings refresh in that
                // case too.
                OnPropertyChanged(nameof(SelectedTemplate));
            }
            catch (Exception ex)
            {
                LoggingService.Error(nameof(RecipientViewModel), correlationId, ex.Message);
            }
        }

        [RelayCommand]
        private void ClearForm()
        {
            var correlationId = Guid.NewGuid().ToString();
            try
            {
                // Resets the text fields and two error flags. Recipients, IncludeCoverPage,
                // RecipientError and InvalidPhoneNumberError are left as they are; Cleanup handles
                // the first two.
                FirstName = string.Empty;
                LastName = string.Empty;
                Company = string.Empty;
                PhoneNumber = string.Empty;
                To = string.Empty;
                From = string.Empty;
                FaxNumber = string.Empty;
                Message = string.Empty;
                Subject = string.Empty;
                ShowValidationErrors = false;
                FirstNameError = false;
                PhoneNumberError = false;
            }
            catch (Exception ex)
            {
                LoggingService.Error(nameof(RecipientViewModel), correlationId, ex.Message);
            }
        }

        /// <summary>
        /// When isNewPrint is true the print folder's files are kept. The default, false, deletes
        /// them after the reset.
        /// </summary>
        public void Cleanup(bool isNewPrint = false)
        {
            // The same id is passed to both catch blocks, so a queuing error and a deletion error
            // from one call share it in the log.
            var correlationId = Guid.NewGuid().ToString();
            try
            {
                // The work is queued to run later on the UI thread. The catch below covers only
                // the queuing; the file deletion inside the lambda catches its own errors.
                App.Current.Dispatcher.BeginInvoke(() =>
                {
                    // Clear does not replace the collection, so both computed flags are raised by
                    // hand.
                    Recipients.Clear();
                    OnPropertyChanged(nameof(HasRecipients));
                    OnPropertyChanged(nameof(CoverPageEnable));
                    // ClearForm runs inside the queued work, so the fields are reset in the same
                    // UI-thread pass as the list.
                    ClearForm();
                    // Set after the form is cleared, so the cover page starts off for the next
                    // job.
                    IncludeCoverPage = false;
                    // Returns the selection to the first template. With no templates, the call
                    // returns early and the old selection stays.
                    SelectTemplate(Templates.FirstOrDefault());

                    if (!isNewPrint)
                    {
                        // Builds the path of a Print folder under the user's local application
                        // data.
                        var printPath = Path.Combine(
                       Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                       "zenbeRex Print Driver",
                       "Print");

                        try
                        {
                            // Only files directly in the folder are removed; subfolders are left.
                            // A missing folder makes GetFiles throw, which is logged below. A file
                            // that cannot be deleted ends the loop, leaving the remaining files in
                            // place.
                            var files = Directory.GetFiles(printPath);

                            foreach (var file in files)
                            {
                                File.Delete(file);
                            }
                        }
                        catch (Exception ex)
                        {
                            LoggingService.Error(nameof(RecipientViewModel), correlationId, ex.Message);
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                LoggingService.Error(nameof(RecipientViewModel), correlationId, ex.Message);
            }
        }

        /// <summary>
        /// Ties the error display to PhoneNumberError alone. It is called when the user corrects a
        /// field.
        /// </summary>
        private void UpdateValidationErrorsVisibility()
        {
            ShowValidationErrors = PhoneNumberError;
        }

        /// <summary>
        /// Generated-property hook: typing any non-blank first name clears its error flag and
        /// refreshes the error display.
        /// </summary>
        partial void OnFirstNameChanged(string? value)
        {
            if (!string.IsNullOrWhiteSpace(value) && FirstNameError)
            {
                FirstNameError = false;
                UpdateValidationErrorsVisibility();
            }
        }

        /// <summary>
        /// Clears the empty-field error as soon as non-blank text is entered, so the message goes
        /// away while typing. A blank value, such as the reset after AddRecipient, changes no
        /// flags, and InvalidPhoneNumberError is not touched here.
        /// </summary>
        partial void OnPhoneNumberChanged(string? value)
        {
            if (!string.IsNullOrWhiteSpace(value) && PhoneNumberError)
            {
                PhoneNumberError = false;
                UpdateValidationErrorsVisibility();
            }
        }

        partial void OnIncludeCoverPageChanged(bool value)
        {
        }

        /// <summary>
        /// Scans one folder for *.html files only. Each file becomes a template whose thumbnail is
        /// expected beside it, with the same name and a .png extension.
        /// </summary>
        private void GetCoverpageTemplates()
        {
            string templatesPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "zenbeRex Print Driver", "Cover Pages");

            // Creating the folder first lets GetFiles below run on a first start instead of
            // throwing.
            if (!Directory.Exists(templatesPath))
                Directory.CreateDirectory(templatesPath);


            var htmlFiles = Directory.GetFiles(templatesPath, "*.html");

            Templates = new ObservableCollection<CoverpageTemplate>();

            // Sorted by full path with the default string comparer, so the first file in that
            // order becomes the default selection.
            foreach (var file in htmlFiles.OrderBy(p => p))
            {
                // The accent and preview-line colors are the same for every template; only the
                // title, path, description and thumbnail differ per file.
                Templates.Add(new CoverpageTemplate
                {
                    Title = Path.GetFileNameWithoutExtension(file),
                    FilePath = file,
                    Description = GetTemplateDescription(Path.GetFileNameWithoutExtension(file)),
                    AccentColor = "#9B59D6",
                    ThumbnailFilePath = Path.Combine(templatesPath, Path.GetFileNameWithoutExtension(file) + ".png"),
                    PreviewLines = new[] { "#9B59D6", "#E0E0E0", "#E0E0E0", "#E0E0E0" }
                });
            }
            // Writes the backing field directly, so no change notification is raised; this runs
            // during construction. With no HTML files the selection stays null and nothing is
            // marked.
            _selectedTemplate = Templates.FirstOrDefault();
            if (_selectedTemplate != null)
                _selectedTemplate.IsSelected = true;
        }

        /// <summary>
        /// Four known titles get fixed text with embedded line breaks, and the match is
        /// case-sensitive. Any other title falls to the default arm; for example, a file named
        /// "Invoice" gives "Invoice\nstyle fax\ncover sheet.".
        /// </summary>
        private string GetTemplateDescription(string title)
        {
            return title switch
            {
                "Urgent" => "Urgent-style fax\ncover sheet.",
                "Professional" => "Minimal \"+FAX\" cover\nsheet with rules.",
                "Simple" => "Minimal attention-\nstyle cover sheet.",
                "Default" => "Standard clean fax\ncover sheet.",
                _ => $"{title}\nstyle fax\ncover sheet.",
            };
        }
    }
}
