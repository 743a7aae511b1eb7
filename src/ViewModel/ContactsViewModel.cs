/*
 * Loads contacts from an injected service into an in-memory list, keeping only those that have a
 * fax number. It exposes that list to a contacts page with a text search, five-per-page paging, a
 * list of page buttons, and commands to edit, delete or send a fax to a contact. The filtered,
 * paged and page-number properties are recomputed from _allContacts, SearchText and CurrentPage
 * each time they are read. So every change to those three must raise change notifications, either
 * through the generated attributes or through explicit OnPropertyChanged calls. Edits go into
 * separate Edit* fields and are copied onto the chosen contact only when saved.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using System.Windows;
using System;
using System.Threading.Tasks;
using velneTo.BusinessLogicLayer;
using velneTo.Model;
using CommunityToolkit.Mvvm.Messaging;
using velneTo.Services;

namespace velneTo.ViewModel
{
    /// <summary>
    /// ViewModel for Contacts page with search and pagination
    /// </summary>
    public partial class ContactsViewModel : BaseViewModel
    {
        // Constants
        private const int PageSize = 5;

        // Observable properties
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(FilteredContacts))]
        [NotifyPropertyChangedFor(nameof(TotalPages))]
        [NotifyPropertyChangedFor(nameof(PagedContacts))]
        [NotifyPropertyChangedFor(nameof(PageNumbers))]
        [NotifyPropertyChangedFor(nameof(CanGoToNextPage))]
        [NotifyCanExecuteChangedFor(nameof(NextPageCommand))]
        private string _searchText = string.Empty;

        /// <summary>
        /// One-based page index, kept within 1..TotalPages by GoToPage's range check, the
        /// previous/next CanExecute guards and DeleteContact's clamp.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(PagedContacts))]
        [NotifyPropertyChangedFor(nameof(CanGoToPreviousPage))]
        [NotifyPropertyChangedFor(nameof(CanGoToNextPage))]
        [NotifyPropertyChangedFor(nameof(PageNumbers))]
        [NotifyCanExecuteChangedFor(nameof(PreviousPageCommand))]
        [NotifyCanExecuteChangedFor(nameof(NextPageCommand))]
        private int _currentPage = 1;

        [ObservableProperty]
        private ContactViewModel _selectedContact;

        [ObservableProperty]
        private bool _isEditDialogOpen;

        [ObservableProperty]
        private string _errorMessage = string.Empty;

        // Edit dialog properties
        [ObservableProperty]
        private string _editName = string.Empty;

        [ObservableProperty]
        private string _editOrganization = string.Empty;

        [ObservableProperty]
        private string _editFaxNumber = string.Empty;

        /// <summary>
        /// Reference to the contact in _allContacts being edited, set by EditContact; SaveEdit
        /// writes straight into it, so the change shows wherever that object is displayed.
        /// </summary>
        private ContactViewModel _editingContact;

        // Services -- Injected Services
        private IContactService _contactService;
            
        public ContactsViewModel(IContactService contactService)
        {
            _contactService = contactService;
            // Not awaited, so the constructor returns before the service call finishes and
            // _allContacts fills in afterwards. LoadSampleData catches its own errors.
            _ = LoadSampleData();
        }

        /// <summary>
        /// Load all the contacts using the GET contact service endpoint
        /// </summary>
        private async Task GetContacts()
        {
            try
            {                
                List<ContactRespoonseModel> contacts = await _contactService.GetAllContacts();
                // Ids count only the contacts that are kept, in service order: if the second of
                // three has no fax, the kept ones get ids 1 and 2.
                int contactId = 1;
                foreach (var contact in contacts)
                {
                    // Picks the first number whose type is "fax" in any letter case; a null phone
                    // list or null type counts as no match, and contacts without a fax number are
                    // dropped.
                    var faxPhoneNumber = contact.phone_numbers?.FirstOrDefault(p => p.phone_number_type?.Equals("fax", StringComparison.OrdinalIgnoreCase) == true);
                    if (faxPhoneNumber != null)
                    {
                        // A null first or last name concatenates as empty, and Trim removes the
                        // leftover space, so only "Smith" gives "Smith"; with both missing the
                        // result is empty and becomes "N/A".
                        var fullName = (contact.first_name + " " + contact.last_name).Trim();
                        _allContacts.Add(new ContactViewModel
                        {
                            Id = contactId++,
                            Name = string.IsNullOrEmpty(fullName) ? "N/A" : fullName,
                            Organization = contact.company_name?? "N/A",
                            FaxNumber = faxPhoneNumber.phone_number?? "N/A"
                        });
                    }
                }                    
            }
            catch (Exception)
            {
                
                // Rethrows with the original stack trace; contacts already added before the
                // failure stay in _allContacts.
                throw;
            }
        }

        /// <summary>
        /// GetContacts appends without clearing, so a second load would add every contact again.
        /// </summary>
        private List<ContactViewModel> _allContacts = new List<ContactViewModel>();


        private async Task LoadSampleData()
        {
            // The correlation id ties the log entry to this one load attempt.
            var correlationId = Guid.NewGuid().ToString();
            try
            {
                await GetContacts();
            }
            catch (Exception ex)
            {
                LoggingService.Error(nameof(ContactsViewModel), correlationId, ex, "Failed to load contacts");
                // Execution falls through to the notifications, so any contacts loaded before the
                // error are still shown alongside the message.
                ErrorMessage = ex.Message;
            }

            // The view bound before the contacts arrived, so every derived property is raised.
            OnPropertyChanged(nameof(FilteredContacts));
            OnPropertyChanged(nameof(TotalPages));
            OnPropertyChanged(nameof(PagedContacts));
            OnPropertyChanged(nameof(PageNumbers));
            OnPropertyChanged(nameof(CanGoToNextPage));
            NextPageCommand.NotifyCanExecuteChanged();
        }

        public IEnumerable<ContactViewModel> FilteredContacts
        {
            get
            {
                if (string.IsNullOrWhiteSpace(SearchText))
                    return _allContacts;

                // Deferred query that is re-evaluated on each enumeration; it matches the search
                // text as a case-insensitive substring of the name, organization or fax number.
                return _allContacts.Where(c =>
                    c.Name.Contains(SearchText, StringComparison.OrdinalIgnoreCase) ||
                    c.Organization.Contains(SearchText, StringComparison.OrdinalIgnoreCase) ||
                    c.FaxNumber.Contains(SearchText, StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// Never below 1, so paging stays valid on an empty list: 0 contacts gives Ceiling(0) = 0,
        /// raised to 1; 11 contacts gives Ceiling(2.2) = 3.
        /// </summary>
        public int TotalPages => Math.Max(1, (int)Math.Ceiling(FilteredContacts.Count() / (double)PageSize));

        public IEnumerable<ContactViewModel> PagedContacts
        {
            get
            {
                // Page 3 skips 10 and takes 5, showing items 11–15; the last page may hold fewer.
                var skip = (CurrentPage - 1) * PageSize;
                return FilteredContacts.Skip(skip).Take(PageSize);
            }
        }

        public bool CanGoToPreviousPage => CurrentPage > 1;

        public bool CanGoToNextPage => CurrentPage < TotalPages;

        public List<int> PageNumbers
        {
            get
            {
                var pages = new List<int>();
                var total = TotalPages;

                // Up to seven pages, every number is listed. Beyond that the list holds the first
                // page, a window of current ±1 clipped to 2..total−1, and the last page, with -1
                // marking each skipped gap. For example, total 10 and current 5 gives
                // 1,-1,4,5,6,-1,10; current 1 gives 1,2,-1,10.
                if (total <= 7)
                {
                    for (int i = 1; i <= total; i++)
                        pages.Add(i);
                }
                else
                {
                    pages.Add(1);

                    // The left gap appears only from page 4 on; on page 3 the window already
                    // reaches page 2.
                    if (CurrentPage > 3)
                        pages.Add(-1);

                    for (int i = Math.Max(2, CurrentPage - 1); i <= Math.Min(total - 1, CurrentPage + 1); i++)
                        pages.Add(i);

                    if (CurrentPage < total - 2)
                        pages.Add(-1);

                    pages.Add(total);
                }

                return pages;
            }
        }

        [RelayCommand]
        private void GoToPage(int page)
        {
            // Out-of-range values, including the -1 gap markers, are ignored.
            if (page >= 1 && page <= TotalPages)
                CurrentPage = page;
        }

        [RelayCommand(CanExecute = nameof(CanGoToPreviousPage))]
        private void PreviousPage()
        {
            // Only reached when CanGoToPreviousPage holds, through the command's CanExecute.
            CurrentPage--;
        }

        [RelayCommand(CanExecute = nameof(CanGoToNextPage))]
        private void NextPage()
        {
            CurrentPage++;
        }

        [RelayCommand]
        private void EditContact(ContactViewModel contact)
        {
            // Copies the values into the edit fields so typing in the dialog leaves the contact
            // untouched until SaveEdit.
            _editingContact = contact;
            EditName = contact.Name;
            EditOrganization = contact.Organization;
            EditFaxNumber = contact.FaxNumber;
            IsEditDialogOpen = true;
        }

        [RelayCommand]
        private void SaveEdit()
        {
            if (_editingContact != null)
            {
                _editingContact.Name = EditName;
                _editingContact.Organization = EditOrganization;
                _editingContact.FaxNumber = EditFaxNumber;
            }
            IsEditDialogOpen = false;
            // The contact's own generated properties already notify its row; this also re-reads
            // the current page.
            OnPropertyChanged(nameof(PagedContacts));
        }

        [RelayCommand]
        private void CancelEdit()
        {
            IsEditDialogOpen = false;
        }

        [RelayCommand]
        private void DeleteContact(ContactViewModel contact)
        {
            // Removed by reference. The page is clamped because the count may shrink: with 6
            // contacts on page 2, deleting one leaves 1 total page, so CurrentPage drops to 1.
            _allContacts.Remove(contact);
            if (CurrentPage > TotalPages)
                CurrentPage = TotalPages;

            OnPropertyChanged(nameof(FilteredContacts));
            OnPropertyChanged(nameof(TotalPages));
            OnPropertyChanged(nameof(PagedContacts));
            OnPropertyChanged(nameof(PageNumbers));
            OnPropertyChanged(nameof(CanGoToPreviousPage));
            OnPropertyChanged(nameof(CanGoToNextPage));
        }

        [RelayCommand]
        private void SendFax(ContactViewModel contact)
        {
            try
            {
                // Send a message to navigate to the Recipient page and pre-populate the selected contact
                WeakReferenceMessenger.Default.Send(new NavigateToRecipientPage(contact));
            }
            catch (Exception)
            {
                // Ignore exceptions -- will not send fax                
            }

        }

        /// <summary>
        /// Generated hook that runs after SearchText has changed and its attribute notifications
        /// have fired.
        /// </summary>
        partial void OnSearchTextChanged(string value)
        {
            // If CurrentPage is already 1 this raises nothing, but SearchText's own notifications
            // still refresh the paged list, page count, page buttons and Next.
            CurrentPage = 1; // Reset to first page on search
        }

        [RelayCommand]
        private void ImportFromCsv()
        {
            // Only the chosen path is shown in a message box; ShowDialog returns a nullable bool,
            // so == true treats both cancel and null as no selection.
            var openFileDialog = new OpenFileDialog
            {
                Filter = "CSV Files (*.csv)|*.csv|All Files (*.*)|*.*",
                Title = "Import Contacts from CSV"
            };

            if (openFileDialog.ShowDialog() == true)
            {
                MessageBox.Show($"Importing from: {openFileDialog.FileName}", "Import CSV", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
    }

    /// <summary>
    /// Contact view model
    /// </summary>
    public partial class ContactViewModel : ObservableObject
    {
        /// <summary>
        /// Derives from ObservableObject so changes to these fields, such as from SaveEdit, update
        /// the bound row directly.
        /// </summary>
        [ObservableProperty]
        private int _id;

        [ObservableProperty]
        private string _name = string.Empty;

        [ObservableProperty]
        private string _organization = string.Empty;

        [ObservableProperty]
        private string _faxNumber = string.Empty;
    }
}
