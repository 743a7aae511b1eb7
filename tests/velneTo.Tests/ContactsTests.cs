/*
 * Checks ContactsViewModel over the contact service and repository: listing, paging five to a
 * page, search, edit with cancel and save, delete, page buttons and change notifications. Most
 * tests use the repository's sample contacts. The last test puts a service in front whose reply
 * the test releases. It shows that contacts arriving after construction still reach the bound
 * page, and that a failed load sets an error message and leaves the page empty.
 */
using velneTo.BusinessLogicLayer;
using velneTo.DataAcessLayer;
using velneTo.Model;
using velneTo.ViewModel;
using Xunit;

namespace velneTo.Tests;

public class ContactsTests
{
    // Joined as ServiceLocator joins them (its constructor loads WPF types, which Linux lacks).
    private static ContactsViewModel NewContacts() =>
        new ContactsViewModel(new ContactService(new ContactRepository()));

    [Fact]
    public void Lists_searches_pages_edits_and_deletes_contacts()
    {
        var contacts = NewContacts();

        // Eight contacts with a fax number, five to a page.
        Assert.Equal(8, contacts.FilteredContacts.Count());
        // Eight contacts at five a page round up to two pages.
        Assert.Equal(2, contacts.TotalPages);
        Assert.Equal(new[] { "Alex Reed", "Blake Morgan", "Casey Brooks", "Dana Hollis", "Evan Price" },
            contacts.PagedContacts.Select(c => c.Name));
        Assert.Equal("+1-202-555-0103", contacts.PagedContacts.First().FaxNumber);

        // Page 2 holds the remaining 8 - 5 = 3, and Next can no longer run from the last page.
        contacts.NextPageCommand.Execute(null);
        Assert.Equal(2, contacts.CurrentPage);
        Assert.Equal(3, contacts.PagedContacts.Count());
        Assert.False(contacts.NextPageCommand.CanExecute(null));

        // A search goes back to page 1 and matches the name, the company or the number.
        contacts.SearchText = "summit";
        Assert.Equal(1, contacts.CurrentPage);
        Assert.Equal("Blake Morgan", Assert.Single(contacts.PagedContacts).Name);
        // A fragment of a fax number narrows the list to the one contact holding it.
        contacts.SearchText = "555-0120";
        Assert.Equal("Harper Quinn", Assert.Single(contacts.PagedContacts).Name);

        var harper = contacts.PagedContacts.Single();
        // Edit opens the dialog on the given contact; EditName is a separate buffer, so the
        // contact only changes on Save.
        contacts.EditContactCommand.Execute(harper);
        Assert.True(contacts.IsEditDialogOpen);
        contacts.EditName = "Harper Stone";
        // Cancel drops the typed name, so the contact keeps Harper Quinn.
        contacts.CancelEditCommand.Execute(null);
        Assert.Equal("Harper Quinn", harper.Name);

        contacts.EditContactCommand.Execute(harper);
        contacts.EditName = "Harper Stone";
        // Save writes the buffer back onto the same object and closes the dialog.
        contacts.SaveEditCommand.Execute(null);
        Assert.False(contacts.IsEditDialogOpen);
        Assert.Equal("Harper Stone", harper.Name);

        // Deleting the only match empties the page; clearing the search then shows the other 7 of
        // the original 8.
        contacts.DeleteContactCommand.Execute(harper);
        Assert.Empty(contacts.PagedContacts);
        contacts.SearchText = string.Empty;
        Assert.Equal(7, contacts.FilteredContacts.Count());
    }

    [Fact]
    public void Deleting_the_last_contact_of_the_last_page_steps_back_a_page()
    {
        var contacts = NewContacts();
        // Page 2 holds three contacts; deleting all of them leaves five, which is one page, so the
        // current page falls back from 2 to 1 rather than pointing past the end.
        contacts.GoToPageCommand.Execute(2);
        // A copy is walked because every delete changes PagedContacts.
        foreach (var contact in contacts.PagedContacts.ToList())
            contacts.DeleteContactCommand.Execute(contact);

        Assert.Equal(1, contacts.TotalPages);
        Assert.Equal(1, contacts.CurrentPage);
        Assert.Equal(5, contacts.PagedContacts.Count());
    }

    [Fact]
    public void Page_numbers_list_each_page_and_out_of_range_pages_are_ignored()
    {
        var contacts = NewContacts();
        // Two pages give one button each, numbered 1 and 2.
        Assert.Equal(new[] { 1, 2 }, contacts.PageNumbers);

        // Out-of-range pages are ignored.
        contacts.GoToPageCommand.Execute(3);
        // Pages 3 and 0 both lie outside 1..2, so neither moves the current page.
        contacts.GoToPageCommand.Execute(0);
        Assert.Equal(1, contacts.CurrentPage);

        // A search typed on page 1 refreshes the page buttons and Next.
        var changed = new List<string?>();
        var nextChanged = 0;
        // Recording property names and CanExecuteChanged calls shows what a bound view would
        // redraw.
        contacts.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
        contacts.NextPageCommand.CanExecuteChanged += (_, _) => nextChanged++;
        contacts.SearchText = "summit";
        // One match leaves a single page, so the buttons and Next must refresh even though the
        // current page stays at 1.
        Assert.Equal(new[] { 1 }, contacts.PageNumbers);
        Assert.Contains(nameof(ContactsViewModel.PageNumbers), changed);
        Assert.Contains(nameof(ContactsViewModel.CanGoToNextPage), changed);
        Assert.NotEqual(0, nextChanged);
    }

    /// <summary>Answers the contacts call when the test says.</summary>
    private sealed class PendingContacts : IContactService
    {
        /// <summary>
        /// The contacts call returns this task, so the view model's load waits until the test
        /// completes or fails it.
        /// </summary>
        public TaskCompletionSource<List<ContactRespoonseModel>> Reply { get; } = new();
        public Task<List<ContactRespoonseModel>> GetAllContacts() => Reply.Task;
        /// <summary>
        /// These members throw if reached; the tests here only need the load.
        /// </summary>
        public ContactRespoonseModel GetContactById(int id) => throw new NotSupportedException();
        public void AddContact(ContactRespoonseModel contact) => throw new NotSupportedException();
        public void UpdateContact(ContactRespoonseModel contact) => throw new NotSupportedException();
        public void DeleteContact(int id) => throw new NotSupportedException();
    }

    [Fact]
    public async Task Contacts_that_arrive_after_the_page_binds_are_shown_and_a_failed_load_says_so()
    {
        var service = new PendingContacts();
        // Built before the reply exists, so the load is still pending when the handlers attach.
        var contacts = new ContactsViewModel(service);
        var changed = new List<string?>();
        var nextChanged = 0;
        contacts.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
        contacts.NextPageCommand.CanExecuteChanged += (_, _) => nextChanged++;

        // The reply carries the repository's contacts, and the asserts straight after expect the
        // first page of five along with notifications for the page, the buttons, the page count
        // and Next.
        service.Reply.SetResult(await new ContactService(new ContactRepository()).GetAllContacts());
        Assert.Equal(5, contacts.PagedContacts.Count());
        Assert.Contains(nameof(ContactsViewModel.PagedContacts), changed);
        Assert.Contains(nameof(ContactsViewModel.PageNumbers), changed);
        Assert.Contains(nameof(ContactsViewModel.TotalPages), changed);
        Assert.NotEqual(0, nextChanged);

        var failing = new PendingContacts();
        var empty = new ContactsViewModel(failing);
        // A failed load puts the exception's message into ErrorMessage and leaves the page without
        // contacts.
        failing.Reply.SetException(new HttpRequestException("Contacts are unavailable"));
        Assert.Contains("Contacts are unavailable", empty.ErrorMessage);
        Assert.Empty(empty.PagedContacts);
    }
}
