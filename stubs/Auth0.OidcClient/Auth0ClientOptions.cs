// Stand-in for the options of the Auth0.OidcClient sign-in package, which no registry here
// serves: only the settings that the program gives.
namespace Auth0.OidcClient;

public class Auth0ClientOptions
{
    public string Domain { get; set; } = string.Empty;
    public string ClientId { get; set; } = string.Empty;
    public string RedirectUri { get; set; } = string.Empty;
    public string PostLogoutRedirectUri { get; set; } = string.Empty;
    public string Scope { get; set; } = string.Empty;
}
