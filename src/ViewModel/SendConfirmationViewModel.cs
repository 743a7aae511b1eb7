/*
 * Lets the user confirm the send or go back. Each command only publishes a navigation message on
 * the default weak-reference messenger, and whichever listener is registered picks the page to
 * show. Each call makes a new GUID, which tags the error it logs.
 */
using System;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using velneTo.Model;
using velneTo.Services;

namespace velneTo.ViewModel
{
    /// <summary>
    /// Shows the recipients and the cover page before sending. HomeViewModel fills both from the
    /// recipient page.
    /// </summary>
    public partial class SendConfirmationViewModel : BaseViewModel
    {
        [ObservableProperty] private ObservableCollection<Recipient>? _recipients;
        [ObservableProperty] private string _selectedCoverPage = string.Empty;

        [RelayCommand]
        private void Send()
        {
            var req = Guid.NewGuid().ToString();
            try
            {
                // The messenger runs handlers during Send, so an exception from a listener lands
                // in the catch below.
                WeakReferenceMessenger.Default.Send(new NavigateToSendFaxPage(null));
            }
            catch (Exception ex)
            {
                // Failures are logged and never thrown, so the command always returns to the view.
                LoggingService.Error("SendConfirmationViewModel", req, ex.Message);
            }
        }

        [RelayCommand]
        private void Back()
        {
            var req = Guid.NewGuid().ToString();
            try
            {
                // Back mirrors Send with the recipient-page message and the same catch-and-log
                // path.
                WeakReferenceMessenger.Default.Send(new NavigateToRecipientPage(null));
            }
            catch (Exception ex)
            {
                LoggingService.Error("SendConfirmationViewModel", req, ex.Message);
            }
        }
    }
}
