/*
 * A country a recipient can be given: its name, dial code and code.
 */
namespace velneTo.Model;

public class CountryCode
{
    public string Name { get; set; } = string.Empty;
    public string DialCode { get; set; } = string.Empty;
    public string Code { get; set; } = string.Empty;
}
