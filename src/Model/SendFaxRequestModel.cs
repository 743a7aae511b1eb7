namespace velneTo.Model;

/// <summary>
/// Body of the message API's create call. Null members are left out when it is sent.
/// </summary>
public class SendFaxRequestModel
{
    public string? SubscriptionId { get; set; }
    public Metadata? Metadata { get; set; }
    public List<Tag>? Tags { get; set; }
    public List<Artifact>? Artifacts { get; set; }
}

public class Metadata
{
    public string? CoverPageEnabled { get; set; }
    public string? ServiceKey { get; set; }
    public string? Direction { get; set; }
    public string? DestinationFaxNumber { get; set; }
    public Recipient? Recipient { get; set; }
    public CoverPage? CoverPage { get; set; }
}

/// <summary>
/// A recipient as the compose form takes it (names, company, country and number) and as the
/// request's metadata sends it (name, company and fax number).
/// </summary>
public class Recipient
{
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public string? Name { get; set; }
    public string? Company { get; set; }
    public string? PhoneNumber { get; set; }
    public CountryCode? CountryCode { get; set; }
    public string? FaxNumber { get; set; }
}

public class CoverPage
{
    public bool Enabled { get; set; }
    public string? Template { get; set; }
    public string? FaxNo { get; set; }
    public string? From { get; set; }
    public string? To { get; set; }
    public string? Company { get; set; }
    public string? Date { get; set; }
    public string? Subject { get; set; }
    public string? Message { get; set; }
    public CustomVars? CustomVars { get; set; }
}

public class CustomVars
{
    public string? Email { get; set; }
    public string? BillCode { get; set; }
    public string? PhoneNumber { get; set; }
    public string? AddressLine1 { get; set; }
    public string? AddressLine2 { get; set; }
    public string? AddressCity { get; set; }
    public string? AddressState { get; set; }
    public string? AddressZip { get; set; }
    public string? AddressMailCode { get; set; }
    public string? AddressMailRegion { get; set; }
    public string? SenderAddressCountry { get; set; }
}

/// <summary>
/// A message tag: sent with a new message, and read back with its time on listed messages.
/// </summary>
public class Tag
{
    public string? Value { get; set; }
    public string? AddedBy { get; set; }
    public string? TagType { get; set; }
    public DateTimeOffset? AddedAt { get; set; }
}

/// <summary>
/// A document of a message: described in the create call, and answered with its upload URL.
/// </summary>
public class Artifact
{
    public string? Name { get; set; }
    public string? MimeType { get; set; }
    public string? Extension { get; set; }
    public string? ArtifactType { get; set; }
    public string? PresignedUrl { get; set; }
    public string? ArtifactMimeType { get; set; }
}

public class SendFaxResponse
{
    public string? MessageId { get; set; }
    public List<Artifact>? Artifacts { get; set; }
    public List<ApiError>? Errors { get; set; }
}

public class UploadArtifactSendRequest
{
    public string MessageId { get; set; } = string.Empty;
    public string ArtifactId { get; set; } = string.Empty;
    public string FilePath { get; set; } = string.Empty;
    public string MimeType { get; set; } = string.Empty;
    public string? Token { get; set; }
}
