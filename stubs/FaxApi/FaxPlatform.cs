// Stand-in for the fax platform's message API and account API, which can't be had here. It keeps
// everything in memory and is written from what the program's FaxRepository sends and reads.
//
// - Every call but the document upload needs a non-empty Bearer token, else 401. The token can't
//   be checked against the sign-in service, so it only names the account whose data is used.
// - Billing: an account starts with no subscription (unpaid). Only an in-process call to
//   Account(token).AddSubscription gives it one; no endpoint, setting, file or variable can.
// - The upload URL handed out for a new message carries its own unguessable key, as a
//   presigned URL does, so the upload needs no token.
// - The fax line is not there: when a message is tagged ready, it is marked sent if its document
//   was uploaded, else failed.
using System.Collections.Concurrent;

namespace FaxApi;

public class FaxPlatform
{
    public const string ReadyTag = "document-ready-for-rast";

    private readonly ConcurrentDictionary<string, FaxAccount> _accounts = new();
    private readonly ConcurrentDictionary<string, FaxMessage> _uploads = new();

    public FaxAccount Account(string token) => _accounts.GetOrAdd(token, _ => new FaxAccount());

    /// <summary>
    /// Builds the web application with both APIs mapped: the account API under /account-api and
    /// the message API under /message-api.
    /// </summary>
    public WebApplication Build(string[] args)
    {
        var app = WebApplication.CreateBuilder(args).Build();

        app.Use(async (context, next) =>
        {
            var header = context.Request.Headers.Authorization.ToString();
            var isUpload = context.Request.Path.StartsWithSegments("/uploads");
            if (!isUpload && (!header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) || header[7..].Trim().Length == 0))
            {
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                return;
            }
            await next();
        });

        app.MapGet("/account-api/my/subscriptions", (HttpContext context) => AccountOf(context).Subscriptions());

        app.MapPost("/message-api/v1/messages", (HttpContext context, CreateMessageRequest request) =>
        {
            var account = AccountOf(context);
            if (!account.HasActiveOutbound(request.SubscriptionId))
            {
                return Results.Json(new
                {
                    errors = new[] { new { code = "SUBSCRIPTION_REQUIRED", message = "No active outbound fax subscription matches the request." } }
                }, statusCode: StatusCodes.Status403Forbidden);
            }

            var artifact = request.Artifacts?.FirstOrDefault();
            var message = account.Add(request);
            message.MimeType = string.IsNullOrWhiteSpace(artifact?.MimeType) ? "application/octet-stream" : artifact.MimeType;
            var uploadKey = Guid.NewGuid().ToString("N");
            _uploads[uploadKey] = message;

            return Results.Json(new
            {
                messageId = message.MessageId,
                artifacts = new[]
                {
                    new
                    {
                        presignedUrl = $"{context.Request.Scheme}://{context.Request.Host}/uploads/{uploadKey}",
                        artifactMimeType = message.MimeType
                    }
                }
            });
        });

        app.MapPut("/uploads/{uploadKey}", async (HttpContext context, string uploadKey) =>
        {
            if (!_uploads.TryGetValue(uploadKey, out var message))
                return Results.NotFound();
            using var body = new MemoryStream();
            await context.Request.Body.CopyToAsync(body);
            message.Document = body.ToArray();
            return Results.Ok();
        });

        app.MapPost("/message-api/v1/messages/{messageId}/tags", (HttpContext context, string messageId, AddTagRequest request) =>
        {
            var message = AccountOf(context).Find(messageId);
            if (message == null)
                return Results.NotFound();
            if (string.IsNullOrWhiteSpace(request.TagName))
                return Results.BadRequest();

            message.AddTag(request.TagName);
            if (request.TagName == ReadyTag)
                message.AddTag(message.Document != null ? "OUTBOUND_TRANSMISSION_DONE" : "FAX_DOC_FAILED");
            return Results.Ok(new { messageId, tagName = request.TagName });
        });

        app.MapGet("/message-api/v1/messages", (HttpContext context, string? tagName, int? size, int? page, string? sortDirection) =>
        {
            var pageSize = Math.Max(1, size ?? 20);
            var tagged = AccountOf(context).Tagged(tagName);
            var ordered = string.Equals(sortDirection, "ASC", StringComparison.OrdinalIgnoreCase)
                ? tagged.OrderBy(m => m.CreatedAt)
                : tagged.OrderByDescending(m => m.CreatedAt);

            return Results.Json(new
            {
                messages = ordered.Skip(Math.Max(0, page ?? 0) * pageSize).Take(pageSize).Select(m => new
                {
                    messageId = m.MessageId,
                    destinationFaxNumber = m.DestinationFaxNumber,
                    subject = m.Subject,
                    createdAt = m.CreatedAt,
                    tags = m.Tags.Select(t => new { value = t.Value, addedAt = t.AddedAt })
                }),
                totalCount = tagged.Count
            });
        });

        return app;
    }

    private FaxAccount AccountOf(HttpContext context) =>
        Account(context.Request.Headers.Authorization.ToString()[7..].Trim());
}

/// <summary>
/// One account's subscriptions and messages.
/// </summary>
public class FaxAccount
{
    private readonly object _lock = new();
    private readonly List<FaxSubscription> _subscriptions = new();
    private readonly List<FaxMessage> _messages = new();
    private DateTimeOffset _lastCreatedAt = DateTimeOffset.MinValue;

    public void AddSubscription(string subscriptionId, string status, string subscriptionType)
    {
        lock (_lock) _subscriptions.Add(new FaxSubscription(subscriptionId, status, subscriptionType));
    }

    public IReadOnlyList<FaxMessage> Messages
    {
        get { lock (_lock) return _messages.ToList(); }
    }

    internal List<FaxSubscription> Subscriptions()
    {
        lock (_lock) return _subscriptions.ToList();
    }

    internal bool HasActiveOutbound(string? subscriptionId)
    {
        lock (_lock) return _subscriptions.Any(s =>
            s.SubscriptionId == subscriptionId && s.Status == "ACTIVE" && s.SubscriptionType == "FAX_OUTBOUND");
    }

    internal FaxMessage Add(CreateMessageRequest request)
    {
        lock (_lock)
        {
            // Creation times only go forward, so two messages never tie in the listing's order.
            var now = DateTimeOffset.UtcNow;
            _lastCreatedAt = now > _lastCreatedAt ? now : _lastCreatedAt.AddTicks(1);

            var message = new FaxMessage
            {
                DestinationFaxNumber = request.Metadata?.DestinationFaxNumber,
                Subject = request.Metadata?.CoverPage?.Subject,
                CreatedAt = _lastCreatedAt
            };
            foreach (var tag in request.Tags ?? new())
            {
                if (!string.IsNullOrWhiteSpace(tag.Value))
                    message.AddTag(tag.Value);
            }
            if (string.Equals(request.Metadata?.Direction, "outbound", StringComparison.OrdinalIgnoreCase))
                message.AddTag("outbox");
            _messages.Add(message);
            return message;
        }
    }

    internal FaxMessage? Find(string messageId)
    {
        lock (_lock) return _messages.FirstOrDefault(m => m.MessageId == messageId);
    }

    internal List<FaxMessage> Tagged(string? tagName)
    {
        lock (_lock) return _messages.Where(m => m.Tags.Any(t => t.Value == tagName)).ToList();
    }
}

public class FaxMessage
{
    private readonly List<FaxTag> _tags = new();

    public string MessageId { get; } = Guid.NewGuid().ToString();
    public string? DestinationFaxNumber { get; init; }
    public string? Subject { get; init; }
    public DateTimeOffset CreatedAt { get; init; }
    public string? MimeType { get; internal set; }
    public byte[]? Document { get; internal set; }

    public IReadOnlyList<FaxTag> Tags
    {
        get { lock (_tags) return _tags.ToList(); }
    }

    internal void AddTag(string value)
    {
        lock (_tags) _tags.Add(new FaxTag(value, DateTimeOffset.UtcNow));
    }
}

public record FaxSubscription(string SubscriptionId, string Status, string SubscriptionType);

public record FaxTag(string Value, DateTimeOffset AddedAt);

public record CreateMessageRequest(string? SubscriptionId, MessageMetadata? Metadata, List<MessageTag>? Tags, List<MessageArtifact>? Artifacts);

public record MessageMetadata(string? Direction, string? DestinationFaxNumber, MessageCoverPage? CoverPage);

public record MessageCoverPage(string? Subject);

public record MessageTag(string? Value);

public record MessageArtifact(string? MimeType);

public record AddTagRequest(string? TagName);
