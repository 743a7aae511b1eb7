/*
 * Drives RecipientViewModel and SendConfirmationViewModel through their commands as a view would,
 * and checks validation flags, added recipients and the navigation messages they publish. The
 * default messenger is shared by the whole process, so each test registers a throwaway listener
 * object and unregisters it in finally, which keeps one test's handler from counting another
 * test's messages.
 */
using CommunityToolkit.Mvvm.Messaging;
using velneTo.BusinessLogicLayer;
using velneTo.DataAcessLayer;
using velneTo.Services;
using velneTo.ViewModel;
using Xunit;

namespace velneTo.Tests;

public class ComposeTests
{
    /// <summary>
    /// A new page for each test, so recipients and flags never carry over.
    /// </summary>
    private static RecipientViewModel NewRecipientPage() =>
        new RecipientViewModel(new FaxService(new FaxRepository()));

    [Fact]
    public void Compose_validates_numbers_adds_recipients_and_asks_for_confirmation()
    {
        var compose = NewRecipientPage();

        // With no number typed, Add raises only the empty-number error and turns the error display
        // on.
        compose.AddRecipientCommand.Execute(null);
        Assert.True(compose.PhoneNumberError);
        Assert.True(compose.ShowValidationErrors);

        // A seven-digit number fails the number check, unlike the ten-digit ones below: it counts
        // as invalid rather than missing, and nothing is added.
        compose.PhoneNumber = "555-0101";
        compose.AddRecipientCommand.Execute(null);
        Assert.False(compose.PhoneNumberError);
        Assert.True(compose.InvalidPhoneNumberError);
        Assert.False(compose.HasRecipients);

        compose.FirstName = "Alex";
        // The chosen country's dial code, +44 for gb, ends up on the recipient; a successful add
        // clears the number box and hides the errors.
        compose.SelectedCountryCode = compose.CountryCodes.Single(c => c.Code == "gb");
        compose.PhoneNumber = "(202) 555-0101";
        compose.AddRecipientCommand.Execute(null);
        var added = Assert.Single(compose.Recipients!);
        Assert.Equal("Alex", added.FirstName);
        Assert.Equal("+44", added.CountryCode!.DialCode);
        Assert.Equal(string.Empty, compose.PhoneNumber);
        Assert.False(compose.ShowValidationErrors);

        // Turning the cover page on enables its fields, and adding another recipient switches both
        // off again.
        compose.IncludeCoverPage = true;
        Assert.True(compose.CoverPageEnable);
        compose.PhoneNumber = "(202) 555-0102";
        compose.AddRecipientCommand.Execute(null);
        Assert.Equal(2, compose.Recipients!.Count);
        Assert.False(compose.CoverPageEnable);
        Assert.False(compose.IncludeCoverPage);

        // Confirmation is only a message, so counting deliveries shows it was sent exactly once.
        var sent = 0;
        var listener = new object();
        WeakReferenceMessenger.Default.Register<NavigateToConfirmationPage>(listener, (_, _) => sent++);
        try
        {
            compose.SendConfirmationCommand.Execute(null);
        }
        finally
        {
            WeakReferenceMessenger.Default.UnregisterAll(listener);
        }
        Assert.Equal(1, sent);
    }

    [Fact]
    public void Confirmation_is_refused_without_recipients_or_with_cover_page_fields_missing()
    {
        var compose = NewRecipientPage();
        var sent = 0;
        var listener = new object();
        WeakReferenceMessenger.Default.Register<NavigateToConfirmationPage>(listener, (_, _) => sent++);
        try
        {
            // With no recipients and no typed number, confirming shows the empty-number error and
            // sends nothing.
            compose.SendConfirmationCommand.Execute(null);
            Assert.True(compose.PhoneNumberError);

            // A typed number that was never added is added on the way to confirmation.
            compose.PhoneNumber = "(202) 555-0101";
            // Only From is filled, so the typed number is added but confirmation stops at the
            // cover page check.
            compose.IncludeCoverPage = true;
            compose.From = "Sender";
            compose.SendConfirmationCommand.Execute(null);
            Assert.Single(compose.Recipients!);
            Assert.True(compose.CoverPageValidationError);
            Assert.True(compose.ShowValidationErrors);
            Assert.False(compose.IsCoverPageInfoReady);

            // Once To, fax number and subject are set, the cover page reads as ready and this
            // third call is the one that sends.
            compose.To = "Receiver";
            compose.FaxNumber = "(202) 555-0199";
            compose.Subject = "Invoice";
            Assert.True(compose.IsCoverPageInfoReady);
            compose.SendConfirmationCommand.Execute(null);
        }
        finally
        {
            WeakReferenceMessenger.Default.UnregisterAll(listener);
        }
        Assert.Equal(1, sent);
        // Retrying confirmation does not add the typed number a second time.
        Assert.Single(compose.Recipients!);
    }

    [Fact]
    public void Confirmation_sends_to_the_send_page_and_goes_back_to_the_recipient_page()
    {
        // The recorded order proves each command publishes its own message: Send first, then Back.
        var confirmation = new SendConfirmationViewModel();
        var messages = new List<string>();
        var listener = new object();
        WeakReferenceMessenger.Default.Register<NavigateToSendFaxPage>(listener, (_, _) => messages.Add("send"));
        WeakReferenceMessenger.Default.Register<NavigateToRecipientPage>(listener, (_, _) => messages.Add("back"));
        try
        {
            confirmation.SendCommand.Execute(null);
            confirmation.BackCommand.Execute(null);
        }
        finally
        {
            WeakReferenceMessenger.Default.UnregisterAll(listener);
        }
        Assert.Equal(new[] { "send", "back" }, messages);
    }
}
