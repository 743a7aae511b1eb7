namespace velneTo.Model;

/// <summary>
/// A contact as the contact store gives it, with its numbers and email addresses.
/// </summary>
public class ContactRespoonseModel
{
    public string? first_name { get; set; }
    public string? last_name { get; set; }
    public string? company_name { get; set; }
    public Phone_Numbers[]? phone_numbers { get; set; }
    public Email_Addresses[]? email_addresses { get; set; }
}

public class Phone_Numbers
{
    public string? phone_number_id { get; set; }
    public string? phone_number { get; set; }
    public string? phone_number_type { get; set; }
    public DateTime created_at { get; set; }
}

public class Email_Addresses
{
    public string? email_address { get; set; }
}
