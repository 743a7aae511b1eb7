// Stand-in for the client of the Auth0.OidcClient sign-in package, which no registry here serves.
// It hands every call on to Duende.IdentityModel.OidcClient with the authority https://{Domain}.
// The real package's WebView2 sign-in window can't be had, so no browser is configured: an
// interactive sign-in or sign-out ends in the error that OidcClient gives, never in a token.
using Duende.IdentityModel.Client;
using Duende.IdentityModel.OidcClient;
using Duende.IdentityModel.OidcClient.Results;

namespace Auth0.OidcClient;

public class Auth0Client
{
    private readonly Duende.IdentityModel.OidcClient.OidcClient _oidcClient;

    public Auth0Client(Auth0ClientOptions options)
    {
        _oidcClient = new Duende.IdentityModel.OidcClient.OidcClient(new OidcClientOptions
        {
            Authority = $"https://{options.Domain}",
            ClientId = options.ClientId,
            RedirectUri = options.RedirectUri,
            PostLogoutRedirectUri = options.PostLogoutRedirectUri,
            Scope = options.Scope
        });
    }

    public Task<LoginResult> LoginAsync(IDictionary<string, string> extraParameters) =>
        _oidcClient.LoginAsync(new LoginRequest { FrontChannelExtraParameters = new Parameters(extraParameters) });

    public Task<LogoutResult> LogoutAsync() => _oidcClient.LogoutAsync();

    public Task<RefreshTokenResult> RefreshTokenAsync(string refreshToken) =>
        _oidcClient.RefreshTokenAsync(refreshToken);
}
