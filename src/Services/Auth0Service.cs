using Auth0.OidcClient;
using Duende.IdentityModel.OidcClient;
using Duende.IdentityModel.OidcClient.Results;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Claims;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace velneTo.Services
{
    /// <summary>
    /// Service for handling Auth0 authentication using the Auth0.OidcClient
    /// </summary>
    public class Auth0Service
    {
        #region Private Methods

        /// <summary>
        /// Sanitises an authentication error message before it is surfaced to the
        /// user. Removes any parenthetical referencing the authentication host and
        /// replaces remaining URLs with a generic reference.
        /// </summary>
        private static string SanitizeAuthError(string? message)
        {
            // Null and empty input both come back as an empty string, so callers always get a
            // non-null message.
            if (string.IsNullOrEmpty(message))
            {
                return message ?? string.Empty;
            }

            // Drop parenthetical suffixes that reference the authentication host.
            var withoutParens = Regex.Replace(message, $@"\s*\([^)]*{Regex.Escape(SettingsService.Instance.Auth0Domain)}[^)]*\)", string.Empty);
            // Replace any remaining bare URLs with a generic reference.
            var withoutUrls = Regex.Replace(withoutParens, @"https?://\S+", "server. ");
            return withoutUrls.Trim();
        }

        /// <summary>
        /// Clears the WebView2 user data folder to ensure a fresh login session.
        /// </summary>
        private void ClearWebView2UserDataFolder(string operationId)
        {
            // Deletion is best-effort. Any failure, such as files still held open, is logged as a
            // warning and swallowed.
            try
            {
                // This path must match WEBVIEW2_USER_DATA_FOLDER as set in the constructor.
                // WebView2 keeps its profile in the EBWebView subfolder of that location.
                var userDataFolder = System.IO.Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "zenbeRex Print Driver",
                    "EBWebView");

                if (System.IO.Directory.Exists(userDataFolder))
                {
                    // The recursive delete removes cookies and cached sign-in state, so the next
                    // login starts without a remembered session.
                    System.IO.Directory.Delete(userDataFolder, true);
                    LoggingService.Info("Auth0Service", operationId, "WebView2 cache folder cleared: {0}", userDataFolder);
                }
            }
            catch (Exception ex)
            {
                LoggingService.Warning("Auth0Service", operationId, "Failed to clear WebView2 cache folder: {0}", ex.Message);
                // Don't throw - this is a best-effort optimization
            }
        }

        #endregion
        /// <summary>
        /// Login, logout and refresh all go through this one client, so its options are fixed once
        /// the service is constructed.
        /// </summary>
        private readonly Auth0Client _auth0Client;

        // Unique identifier for this Auth0Service instance
        private readonly string _operationId;

        /// <summary>
        /// Initialises the Auth0 client with required configuration
        /// </summary>
        public Auth0Service()
        {
            // This id tags only log entries about construction. Each public operation generates
            // its own id.
            _operationId = Guid.NewGuid().ToString();
            
            // Set WebView2 user data folder to app data to avoid permission issues
            var userDataFolder = System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "zenbeRex Print Driver");
            // The variable is process-wide and is read when a WebView2 environment is created. It
            // therefore has to be set before the first login opens a browser window.
            Environment.SetEnvironmentVariable("WEBVIEW2_USER_DATA_FOLDER", userDataFolder);
            
            // Domain and client id are read once here. Later changes to the settings apply only to
            // a new Auth0Service.
            var options = new Auth0ClientOptions
            {
                Domain = SettingsService.Instance.Auth0Domain,
                ClientId = SettingsService.Instance.Auth0ClientId,
                RedirectUri = "efaxprint://callback",
                PostLogoutRedirectUri = "efaxprint://callback",
                Scope = "openid profile email"
            };
            
            _auth0Client = new Auth0Client(options);
            
            LoggingService.Info("Auth0Service", _operationId, "Auth0 service initialized with domain: {0}", options.Domain);
        }

        /// <summary>
        /// Performs Auth0 login using the Auth0.OidcClient
        /// </summary>
        /// <returns>Login result with tokens and user information</returns>
        public async Task<Auth0LoginResult> LoginAsync()
        {
            // Each call gets a fresh id, so repeated logins can be told apart in the logs.
            var operationId = Guid.NewGuid().ToString();
            
            try
            {
                LoggingService.Info("Auth0Service", operationId, "Starting Auth0 login");
                
                // Perform Auth0 login with audience parameter for API access
                var extraParameters = new Dictionary<string, string>
                {
                    { "audience", SettingsService.Instance.Auth0Audience }
                };
                
                // The audience parameter asks for an access token issued for the configured API.
                var loginResult = await _auth0Client.LoginAsync(extraParameters);
                
                // Failures reported by the client arrive here as a result, not as an exception.
                if (loginResult.IsError)
                {
                    LoggingService.Error("Auth0Service", operationId, "Auth0 login failed: {0}", loginResult.Error);

                    // Clear WebView2 cache on failure to ensure fresh attempt
                    ClearWebView2UserDataFolder(operationId);

                    // Sanitize terse Auth0 failure messages so the user doesn't
                    // see internal URLs.
                    var sanitized = SanitizeAuthError(loginResult.Error);
                    return new Auth0LoginResult
                    {
                        Success = false,
                        ErrorMessage = sanitized
                    };
                }
                
                // The email claim may be absent. "unknown" is used only in this log line.
                LoggingService.Info("Auth0Service", operationId, "Auth0 login successful for user: {0}", 
                    loginResult.User?.FindFirst("email")?.Value ?? "unknown");
                
                // Profile fields are copied from claims and stay null when the matching claim is
                // missing.
                return new Auth0LoginResult
                {
                    Success = true,
                    AccessToken = loginResult.AccessToken,
                    IdToken = loginResult.IdentityToken,
                    RefreshToken = loginResult.RefreshToken,
                    ExpiresAt = loginResult.AccessTokenExpiration,
                    User = loginResult.User,
                    Email = loginResult.User?.FindFirst("email")?.Value,
                    Name = loginResult.User?.FindFirst("name")?.Value,
                    Picture = loginResult.User?.FindFirst("picture")?.Value
                };
            }
            catch (Exception ex)
            {
                // Exceptions become a failed result, so LoginAsync never throws to its caller.
                LoggingService.Error("Auth0Service", operationId, ex, "Exception during Auth0 login");
                
                // Clear WebView2 cache on exception to ensure fresh attempt
                ClearWebView2UserDataFolder(operationId);

                return new Auth0LoginResult
                {
                    Success = false,
                    ErrorMessage = SanitizeAuthError(ex.Message)
                };
            }
        }

        /// <summary>
        /// Performs Auth0 logout
        /// </summary>
        /// <returns>True if logout successful</returns>
        public async Task<bool> LogoutAsync()
        {
            var operationId = Guid.NewGuid().ToString();
            
            // Any failure yields false instead of an exception. Stored tokens and settings are not
            // touched here.
            try
            {
                LoggingService.Info("Auth0Service", operationId, "Starting Auth0 logout");
                
                // Perform Auth0 logout
                await _auth0Client.LogoutAsync();
                
                LoggingService.Info("Auth0Service", operationId, "Auth0 logout successful");
                
                return true;
            }
            catch (Exception ex)
            {
                LoggingService.Error("Auth0Service", operationId, ex, "Exception during Auth0 logout");
                return false;
            }
        }

        /// <summary>
        /// Refreshes the access token using refresh token
        /// </summary>
        /// <param name="refreshToken">The refresh token</param>
        /// <returns>Refresh result with new tokens</returns>
        public async Task<Auth0LoginResult> RefreshTokenAsync(string refreshToken)
        {
            var operationId = Guid.NewGuid().ToString();
            
            try
            {
                LoggingService.Info("Auth0Service", operationId, "Refreshing Auth0 token");
                
                // Perform token refresh
                var refreshResult = await _auth0Client.RefreshTokenAsync(refreshToken);
                
                if (refreshResult.IsError)
                {
                    LoggingService.Error("Auth0Service", operationId, "Token refresh failed: {0}", refreshResult.Error);
                    return new Auth0LoginResult
                    {
                        Success = false,
                        ErrorMessage = refreshResult.Error
                    };
                }
                
                LoggingService.Info("Auth0Service", operationId, "Token refresh successful");
                
                // No user or profile fields are filled on refresh. Callers keep those from the
                // original login.
                return new Auth0LoginResult
                {
                    Success = true,
                    AccessToken = refreshResult.AccessToken,
                    IdToken = refreshResult.IdentityToken,
                    RefreshToken = refreshResult.RefreshToken,
                    ExpiresAt = refreshResult.AccessTokenExpiration
                };
            }
            catch (Exception ex)
            {
                LoggingService.Error("Auth0Service", operationId, ex, "Exception during token refresh");
                return new Auth0LoginResult
                {
                    Success = false,
                    ErrorMessage = ex.Message
                };
            }
        }
    }

    /// <summary>
    /// Result of Auth0 login operation
    /// </summary>
    public class Auth0LoginResult
    {
        public bool Success { get; set; }
        public string? ErrorMessage { get; set; }
        public string? AccessToken { get; set; }
        public string? IdToken { get; set; }
        public string? RefreshToken { get; set; }
        /// <summary>
        /// Left at default(DateTimeOffset) on every failed result.
        /// </summary>
        public DateTimeOffset ExpiresAt { get; set; }
        public ClaimsPrincipal? User { get; set; }
        public string? Email { get; set; }
        public string? Name { get; set; }
        public string? Picture { get; set; }
    }
}
