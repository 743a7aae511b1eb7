namespace velneTo.Model;

/// <summary>
/// One page of messages from the message API. Errors stays null unless the API lists errors.
/// </summary>
public class GetFaxesResponseModel
{
    public List<Message>? Messages { get; set; }
    public int? TotalCount { get; set; }
    public List<ApiError>? Errors { get; set; }
}

public class Message
{
    public string? OriginatingFaxNumber { get; set; }
    public string? DestinationFaxNumber { get; set; }
    public string? Sender { get; set; }
    public string? Subject { get; set; }
    public DateTimeOffset? CreatedAt { get; set; }
    public DateTimeOffset? ReceivedAt { get; set; }
    public List<Tag>? Tags { get; set; }
}

public class ApiError
{
    public string? Code { get; set; }
    public string? Message { get; set; }
}
