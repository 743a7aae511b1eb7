/*
 * Holds one fax entry's display fields as observable properties, so bound list rows refresh when a
 * value changes, and offers a view action that shows a dialog naming the sender's organization.
 * The toolkit's source generator builds the change notification and the command from the
 * attributes.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Linq;
using System.Windows;

namespace velneTo.ViewModel
{
    /// <summary>
    /// ViewModel for a single fax item in the list
    /// </summary>
    public partial class FaxItemViewModel : BaseViewModel
    {
        /// <summary>
        /// Selection state lives on each item, so a list can check which items are selected without
        /// a separate selection collection.
        /// </summary>
        [ObservableProperty]
        public partial bool IsSelected { get; set; }

        [ObservableProperty]
        public partial string Organization { get; set; } = string.Empty;

        [ObservableProperty]
        public partial string Status { get; set; } = string.Empty;

        [ObservableProperty]
        public partial string Subject { get; set; } = string.Empty;

        [ObservableProperty]
        public partial string FromNumber { get; set; } = string.Empty;

        [ObservableProperty]
        public partial string ToNumber { get; set; } = string.Empty;

        [ObservableProperty]
        public partial string ReceivedOn { get; set; } = string.Empty;

        [ObservableProperty]
        public partial string ReceivedDate { get; set; } = string.Empty;

        /// <summary>
        /// Copies every field, including selection, into a separate object, so later edits to the
        /// copy don't raise change notifications on the original.
        /// </summary>
        public FaxItemViewModel(FaxItemViewModel item)
        {
            this.Organization = item.Organization;
            this.Status = item.Status;
            this.Subject = item.Subject;
            this.FromNumber = item.FromNumber;
            this.ToNumber = item.ToNumber;
            this.ReceivedOn = item.ReceivedOn;
            this.ReceivedDate = item.ReceivedDate;
            this.IsSelected = item.IsSelected;
        }

        public FaxItemViewModel()
        {
        }

        /// <summary>
        /// The generator exposes this method to bindings as ViewCommand.
        /// </summary>
        [RelayCommand]
        private void View()
        {
            // The dialog is modal and blocks until the user closes it.
            MessageBox.Show($"Viewing fax from {Organization}", "View Fax", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
