/*
 * Exercises the fax send and outbox flow end to end against the in-process fax platform that
 * TestSetup starts, with each test signing in first through TestSetup. A send needs
 * GetSubscriptionsAsync to run first, because BuildRequest reads the outbound subscription from
 * the static FaxRepository cache it fills. The service then uploads the file at
 * TestSetup.DocumentPath and tags the message ready, and OutboxViewModel lists what the platform
 * stored. TestSetup.FailWhen and the cache are static and shared, so each test that sets FailWhen
 * clears it in a finally block.
 */
using FaxApi;
using velneTo.BusinessLogicLayer;
using velneTo.DataAcessLayer;
using velneTo.Model;
using velneTo.ViewModel;
using Xunit;

namespace velneTo.Tests;

public class FaxTests : IDisposable
{
    /// <summary>
    /// Fixed bytes written before each test and compared against what the platform received, to
    /// show the upload carried the file unchanged.
    /// </summary>
    private static readonly byte[] Document = { 0x49, 0x49, 0x2A, 0x00, 0x08, 0x00, 0x00, 0x00 };

    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts with the document present
    /// and Dispose removes it afterwards.
    /// </summary>
    public FaxTests() => File.WriteAllBytes(TestSetup.DocumentPath, Document);

    public void Dispose() => File.Delete(TestSetup.DocumentPath);

    // Joined as ServiceLocator joins them.
    private static FaxService NewFaxService() => new(new FaxRepository());

    /// <summary>
    /// The request SendFaxViewModel builds for one number, with the cached outbound subscription.
    /// </summary>
    private static SendFaxRequestModel BuildRequest(string faxNumber, string? coverSubject = null)
    {
        // Takes the first cached subscription that is both ACTIVE and FAX_OUTBOUND, ignoring case;
        // it is null when the cache was never filled or nothing matches.
        var request = new SendFaxRequestModel
        {
            SubscriptionId = FaxRepository.CachedSubscriptions?.FirstOrDefault(s =>
                string.Equals(s.Status, "ACTIVE", StringComparison.OrdinalIgnoreCase) &&
                string.Equals(s.SubscriptionType, "FAX_OUTBOUND", StringComparison.OrdinalIgnoreCase))?.SubscriptionId,
            Metadata = new Metadata
            {
                CoverPageEnabled = coverSubject != null ? "true" : "false",
                ServiceKey = "FAX_SERVICE",
                Direction = "outbound",
                DestinationFaxNumber = faxNumber,
                Recipient = new Recipient { Name = string.Empty, Company = string.Empty, FaxNumber = faxNumber }
            },
            Tags = new List<Tag> { new() { Value = "MessageType:OUTBOUND_FAX", AddedBy = "Print-Driver", TagType = "WORKFLOW" } },
            Artifacts = new List<Artifact>
            {
                new() { Name = "InProcess.tif", MimeType = "application/tif", Extension = "tif", ArtifactType = "ORIGINAL_INBOUND" }
            }
        };
        // The cover page object is added only with a subject, which keeps it consistent with the
        // CoverPageEnabled string set above.
        if (coverSubject != null)
            request.Metadata.CoverPage = new CoverPage { Enabled = true, Template = "DEFAULT", Subject = coverSubject, CustomVars = new CustomVars() };
        return request;
    }

    private static async Task WhenLoaded(OutboxViewModel outbox)
    {
        // Polls at most 500 times, 20 ms apart (about 10 seconds), then asserts. A load that never
        // finishes fails the test instead of hanging it.
        for (var i = 0; i < 500 && outbox.IsRunning; i++)
            await Task.Delay(20);
        Assert.False(outbox.IsRunning);
    }

    [Fact]
    public async Task Send_uploads_the_document_and_marks_the_fax_ready()
    {
        var account = TestSetup.SignInAsNewAccount();
        account.AddSubscription("sub-in", "ACTIVE", "FAX_INBOUND");
        account.AddSubscription("sub-out", "ACTIVE", "FAX_OUTBOUND");
        var fax = NewFaxService();

        // The cache keeps the platform's order, so the inbound subscription comes first.
        Assert.True(await fax.GetSubscriptionsAsync());
        Assert.Equal(new[] { "sub-in", "sub-out" }, FaxRepository.CachedSubscriptions!.Select(s => s.SubscriptionId));
        Assert.Equal(2, fax.Subscriptions.Count);

        var request = BuildRequest("+12025550101");
        // sub-in is skipped because it is inbound, so BuildRequest picks sub-out.
        Assert.Equal("sub-out", request.SubscriptionId);
        var result = await fax.SendFaxAsync(request);

        Assert.True(result.IsSuccess);
        var sent = Assert.Single(account.Messages);
        Assert.Equal("+12025550101", sent.DestinationFaxNumber);
        Assert.Equal(Document, sent.Document);
        Assert.Equal("application/tif", sent.MimeType);
        Assert.Contains(sent.Tags, t => t.Value == FaxPlatform.ReadyTag);

        // A fax that can't be marked ready is not reported as sent.
        TestSetup.FailWhen = r => r.Path.Value!.EndsWith("/tags");
        // The platform answers the tag request with 503, so the upload succeeds but the message is
        // never marked ready and the send reports failure.
        try
        {
            Assert.False((await fax.SendFaxAsync(request)).IsSuccess);
        }
        finally
        {
            TestSetup.FailWhen = null;
        }
        // The failed resend still created a message, which is the last one, but it carries no
        // ready tag.
        Assert.DoesNotContain(account.Messages.Last().Tags, t => t.Value == FaxPlatform.ReadyTag);
    }

    [Fact]
    public async Task Outbox_lists_sent_faxes_newest_first_with_their_status_in_pages()
    {
        var account = TestSetup.SignInAsNewAccount();
        account.AddSubscription("sub-out", "ACTIVE", "FAX_OUTBOUND");
        var fax = NewFaxService();
        Assert.True(await fax.GetSubscriptionsAsync());
        Assert.True((await fax.SendFaxAsync(BuildRequest("+12025550101"))).IsSuccess);
        Assert.True((await fax.SendFaxAsync(BuildRequest("+12025550102", "Contract"))).IsSuccess);

        // Without the document the send fails.
        File.Delete(TestSetup.DocumentPath);
        // With no file on disk the send fails. The outbox count of 3 below shows that no message
        // was kept for this attempt.
        var missing = await fax.SendFaxAsync(BuildRequest("+12025550103"));
        Assert.False(missing.IsSuccess);
        Assert.Contains("File to upload not found", missing.Error!.ErrorDetail);

        // A message whose upload failed, marked ready, fails on the line.
        File.WriteAllBytes(TestSetup.DocumentPath, Document);
        // Only the upload fails here, so the message for 0103 exists without a document.
        TestSetup.FailWhen = r => r.Path.StartsWithSegments("/uploads");
        try
        {
            Assert.False((await fax.SendFaxAsync(BuildRequest("+12025550103"))).IsSuccess);
        }
        finally
        {
            TestSetup.FailWhen = null;
        }
        // Tagging it ready through the repository directly makes the platform attempt it, and the
        // outbox later shows it as Failed.
        await new FaxRepository().SetSendTagAsync(account.Messages.Last().MessageId);

        // Constructing the view model starts a load, which WhenLoaded waits out.
        var outbox = new OutboxViewModel(fax);
        await WhenLoaded(outbox);
        Assert.False(outbox.HasError, outbox.ErrorMessage);
        Assert.Equal(3, outbox.TotalCount);
        // Numbers come back formatted and newest first: 0103 was sent last.
        Assert.Equal(new[] { "+1 (202) 555-0103", "+1 (202) 555-0102", "+1 (202) 555-0101" }, outbox.FaxItems.Select(i => i.ToNumber));
        Assert.Equal(new[] { "Failed", "Delivered", "Delivered" }, outbox.FaxItems.Select(i => i.Status));
        Assert.Equal("Contract", outbox.FaxItems[1].Subject);

        // Changing PageSize reloads the list. Three faxes at 2 per page give 2 pages, since the
        // count is rounded up.
        outbox.PageSize = 2;
        await WhenLoaded(outbox);
        Assert.Equal(2, outbox.TotalPages);
        Assert.Equal(new[] { "+1 (202) 555-0103", "+1 (202) 555-0102" }, outbox.FaxItems.Select(i => i.ToNumber));
        Assert.Equal(new[] { "1", "2" }, outbox.PageNumbers.Select(p => p.Label));
        Assert.True(outbox.PageNumbers[0].IsCurrent);
        Assert.False(outbox.PreviousPageCommand.CanExecute(null));

        // Page 2 holds the one fax left over, so Next is disabled there.
        await outbox.NextPageCommand.ExecuteAsync(null);
        Assert.Equal(2, outbox.CurrentPage);
        Assert.Equal("+1 (202) 555-0101", Assert.Single(outbox.FaxItems).ToNumber);
        Assert.False(outbox.NextPageCommand.CanExecute(null));

        // A new sort reloads from page 1, so the oldest two appear.
        outbox.SelectedSort = "Oldest First";
        await WhenLoaded(outbox);
        Assert.Equal(1, outbox.CurrentPage);
        Assert.Equal(new[] { "+1 (202) 555-0101", "+1 (202) 555-0102" }, outbox.FaxItems.Select(i => i.ToNumber));
    }

    /// <summary>Answers each outbox load with the page it holds.</summary>
    private sealed class FixedPages : IFaxService
    {
        /// <summary>
        /// Every load gets the same Page whatever the arguments, and the other members throw, so
        /// any unexpected call fails the test.
        /// </summary>
        public GetFaxesResponseModel Page { get; set; } = new();
        public SubscriptionsResponse Subscriptions => throw new NotSupportedException();
        public Task<GetFaxesResponseModel> GetFaxesAsync(int pageNumber, int pageSize, string status, string search, string sortOrder) => Task.FromResult(Page);
        public Task<SendFaxResult> SendFaxAsync(SendFaxRequestModel sendRequest) => throw new NotSupportedException();
        public Task<bool> GetSubscriptionsAsync() => throw new NotSupportedException();
    }

    [Fact]
    public async Task Outbox_counts_past_32767_faxes_and_an_empty_or_failed_load_clears_the_rows()
    {
        // A token valid for an hour keeps the outbox from signing in again, which the last test
        // shows happens near expiry.
        TestSetup.SignIn(Guid.NewGuid().ToString(), DateTimeOffset.Now.AddHours(1));
        var rows = new GetFaxesResponseModel
        {
            Messages = new List<Message> { new() { DestinationFaxNumber = "+12025550101", CreatedAt = DateTimeOffset.Now } },
            TotalCount = 40000
        };
        var faxes = new FixedPages { Page = rows };
        var outbox = new OutboxViewModel(faxes);
        await WhenLoaded(outbox);
        Assert.False(outbox.HasError, outbox.ErrorMessage);
        Assert.Equal(40000, outbox.TotalCount);
        // The count of 40000 is above 32767, and 40000 / 8000 implies a default page size of 5.
        Assert.Equal(8000, outbox.TotalPages);
        Assert.Single(outbox.FaxItems);

        // An empty result still reports 1 page rather than 0, with Next disabled.
        faxes.Page = new GetFaxesResponseModel { Messages = new List<Message>(), TotalCount = 0 };
        await outbox.RefreshCommand.ExecuteAsync(null);
        Assert.True(outbox.IsEmpty);
        Assert.Empty(outbox.FaxItems);
        Assert.Equal(1, outbox.TotalPages);
        Assert.False(outbox.NextPageCommand.CanExecute(null));

        // An error from the API leaves no rows of an earlier load beside it.
        faxes.Page = rows;
        // The rows are restored first, so the error case below starts with one row showing.
        await outbox.RefreshCommand.ExecuteAsync(null);
        Assert.Single(outbox.FaxItems);
        // A response carrying only Errors sets HasError and clears the earlier row.
        faxes.Page = new GetFaxesResponseModel { Errors = new List<ApiError> { new() { Code = "500", Message = "Server error" } } };
        await outbox.RefreshCommand.ExecuteAsync(null);
        Assert.True(outbox.HasError);
        Assert.Empty(outbox.FaxItems);
    }

    [Fact]
    public async Task Without_an_active_outbound_subscription_the_send_is_refused_with_the_api_error()
    {
        var account = TestSetup.SignInAsNewAccount();
        account.AddSubscription("sub-in", "ACTIVE", "FAX_INBOUND");
        // The only outbound subscription is CANCELLED, so BuildRequest leaves SubscriptionId null
        // and the platform refuses the send without storing a message.
        account.AddSubscription("sub-old", "CANCELLED", "FAX_OUTBOUND");
        var fax = NewFaxService();

        Assert.True(await fax.GetSubscriptionsAsync());
        Assert.DoesNotContain(FaxRepository.CachedSubscriptions!, s => s.Status == "ACTIVE" && s.SubscriptionType == "FAX_OUTBOUND");

        var result = await fax.SendFaxAsync(BuildRequest("+12025550101"));
        Assert.False(result.IsSuccess);
        Assert.StartsWith("SUBSCRIPTION_REQUIRED: ", result.Error!.ErrorDetail);
        Assert.Empty(account.Messages);
    }

    [Fact]
    public async Task Without_a_token_subscriptions_fail_to_load_and_the_outbox_shows_the_status()
    {
        // An empty token makes the platform answer 401, both for subscriptions and for the outbox
        // load.
        TestSetup.SignIn(string.Empty, DateTimeOffset.Now.AddHours(1));
        var fax = NewFaxService();

        Assert.False(await fax.GetSubscriptionsAsync());
        // A failed load leaves Subscriptions null.
        Assert.Null(fax.Subscriptions);

        var outbox = new OutboxViewModel(fax);
        await WhenLoaded(outbox);
        Assert.True(outbox.HasError);
        Assert.StartsWith("401", outbox.ErrorMessage);
        Assert.Empty(outbox.FaxItems);
    }

    [Fact]
    public async Task A_token_expiring_within_ten_minutes_makes_the_outbox_sign_in_again()
    {
        // Nine minutes is inside the ten-minute window, so the outbox tries to sign in again at a
        // loopback port where nothing answers.
        TestSetup.SignIn(Guid.NewGuid().ToString(), DateTimeOffset.Now.AddMinutes(9));

        var outbox = new OutboxViewModel(NewFaxService());
        await WhenLoaded(outbox);

        Assert.True(outbox.HasError);
        Assert.NotEmpty(outbox.ErrorMessage);
        // The sign-in failure must not expose the sign-in host address in the message shown.
        Assert.DoesNotContain("127.0.0.1", outbox.ErrorMessage);
        Assert.Empty(outbox.FaxItems);
    }
}
