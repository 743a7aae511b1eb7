namespace velneTo.Model;

/// <summary>
/// The account's subscriptions, as the account API lists them.
/// </summary>
public class SubscriptionsResponse : List<Subscription>
{
}

public class Subscription
{
    public string? SubscriptionId { get; set; }
    public string? Status { get; set; }
    public string? SubscriptionType { get; set; }
}
