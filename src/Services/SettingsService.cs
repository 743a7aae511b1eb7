using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace velneTo.Services
{
    /// <summary>
    /// Service for managing application settings and secure token storage
    /// </summary>
    public class SettingsService
    {
        /// <summary>
        /// Created lazily on the first access to Instance and kept for the life of the process.
        /// </summary>
        private static SettingsService? _instance;
        private static readonly object _lock = new object();
        private readonly string _settingsFolder;
        private readonly string _settingsFilePath;
        private AppSettings _settings;
        private readonly string _operationId;

        /// <summary>
        /// Gets the singleton instance of SettingsService
        /// </summary>
        public static SettingsService Instance
        {
            get
            {
                // The unlocked test skips the lock once the instance exists. The ??= inside the
                // lock stops two racing threads from creating two instances.
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        _instance ??= new SettingsService();
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Private constructor for singleton pattern
        /// </summary>
        private SettingsService()
        {
            // This id is shared by log entries written during loading. SaveSettings and
            // UpdateToken use a fresh id per call.
            _operationId = Guid.NewGuid().ToString();
            _settingsFolder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "zenbeRex Print Driver",
                "Settings"
            );
            _settingsFilePath = Path.Combine(_settingsFolder, "settings.json");
            // Defaults are in place before Initialize runs, so _settings is never null even if
            // loading fails.
            _settings = new AppSettings();
            
            Initialize();
        }

        /// <summary>
        /// Initializes the settings service by loading settings from file
        /// </summary>
        private void Initialize()
        {
            // Any failure here leaves default settings in memory, so the constructor does not
            // throw because of file problems.
            try
            {
                LoggingService.Info("SettingsService", _operationId, "Initializing settings service");

                // Ensure settings folder exists
                if (!Directory.Exists(_settingsFolder))
                {
                    LoggingService.Debug("SettingsService", _operationId, "Settings folder not found, creating: {0}", _settingsFolder);
                    Directory.CreateDirectory(_settingsFolder);
                }

                // Load existing settings if file exists
                if (File.Exists(_settingsFilePath))
                {
                    LoggingService.Debug("SettingsService", _operationId, "Loading settings from: {0}", _settingsFilePath);
                    // LoadSettings handles its own errors by falling back to defaults. An
                    // unreadable file is left on disk as it is.
                    LoadSettings();
                }
                else
                {
                    LoggingService.Debug("SettingsService", _operationId, "Settings file not found, creating default settings");
                    // Create default settings
                    CreateDefaultSettings();
                }

                LoggingService.Info("SettingsService", _operationId, "Settings service initialized successfully");
            }
            catch (Exception ex)
            {
                LoggingService.Error("SettingsService", _operationId, ex, "Error initializing settings service");
                _settings = new AppSettings();
            }
        }

        /// <summary>
        /// Loads settings from the settings file
        /// </summary>
        private void LoadSettings()
        {
            try
            {
                var jsonContent = File.ReadAllText(_settingsFilePath);
                // Case-insensitive matching accepts property names in other casing. Properties
                // missing from the file keep their initializer defaults.
                var settings = JsonSerializer.Deserialize<AppSettings>(jsonContent, new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                });

                if (settings != null)
                {
                    _settings = settings;
                    LoggingService.Info("SettingsService", _operationId, "Settings loaded successfully. Token expiry: {0}", _settings.TokenExpiry);
                }
                else
                {
                    LoggingService.Warning("SettingsService", _operationId, "Failed to deserialize settings, using defaults");
                    _settings = new AppSettings();
                }
            }
            catch (Exception ex)
            {
                LoggingService.Error("SettingsService", _operationId, ex, "Error loading settings file");
                _settings = new AppSettings();
            }
        }

        /// <summary>
        /// Creates default settings file
        /// </summary>
        private void CreateDefaultSettings()
        {
            try
            {
                // Expiry is set to the current time, so IsTokenExpired reports true right after
                // the first run until a real token is stored.
                _settings = new AppSettings
                {
                    Token = string.Empty,
                    TokenExpiry = DateTimeOffset.Now
                };
                
                // SaveSettings swallows its own errors, so this catch only sees failures raised
                // before the save.
                SaveSettings();
                LoggingService.Info("SettingsService", _operationId, "Default settings created and saved");
            }
            catch (Exception ex)
            {
                LoggingService.Error("SettingsService", _operationId, ex, "Error creating default settings");
            }
        }

        /// <summary>
        /// Saves current settings to file
        /// </summary>
        public void SaveSettings()
        {
            try
            {
                var jsonContent = JsonSerializer.Serialize(_settings, new JsonSerializerOptions
                {
                    WriteIndented = true
                });
                
                // The whole file is replaced in one write. Errors are logged and swallowed, so
                // callers cannot tell whether the save succeeded.
                File.WriteAllText(_settingsFilePath, jsonContent);
                LoggingService.Debug("SettingsService", Guid.NewGuid().ToString(), "Settings saved successfully");
            }
            catch (Exception ex)
            {
                LoggingService.Error("SettingsService", Guid.NewGuid().ToString(), ex, "Error saving settings");
            }
        }

        /// <summary>
        /// Gets the application settings object
        /// </summary>
        public AppSettings Settings
        {
            get => _settings;
            // Assigning a new object saves immediately. Edits made to properties of the returned
            // object are saved only by a later save call.
            set
            {
                _settings = value;
                SaveSettings();
            }
        }

        /// <summary>
        /// Gets the current token
        /// </summary>
        public string Token
        {
            // The token is decrypted on every read, and an empty stored token yields an empty
            // string.
            get => DecryptToken(_settings.Token);
            set
            {
                // The setter saves right away. Use UpdateToken to change the token and its expiry
                // with a single write.
                _settings.Token = EncryptToken(value);
                SaveSettings();
            }
        }

        /// <summary>
        /// Gets the token expiry date
        /// </summary>
        public DateTimeOffset TokenExpiry
        {
            get => _settings.TokenExpiry;
            set
            {
                _settings.TokenExpiry = value;
                SaveSettings();
            }
        }

        /// <summary>
        /// Checks if the current token is expired
        /// </summary>
        public bool IsTokenExpired()
        {
            // An expiry equal to now already counts as expired. MinValue, as set by ClearToken,
            // always counts as expired.
            return DateTimeOffset.Now >= _settings.TokenExpiry;
        }

        /// <summary>
        /// Gets the Auth0 domain, falling back to the default domain
        /// </summary>
        public string Auth0Domain
        {
            // The fallback applies when the file holds an empty or null value. A property missing
            // from the file already keeps the AppSettings default.
            get => string.IsNullOrEmpty(_settings.Auth0Domain) 
                ? "auth.faxservice.example" 
                : _settings.Auth0Domain;
        }

        /// <summary>
        /// Gets the Auth0 client ID, falling back to the default client ID
        /// </summary>
        public string Auth0ClientId
        {
            get => string.IsNullOrEmpty(_settings.Auth0ClientId) 
                ? "YOUR_AUTH0_CLIENT_ID" 
                : _settings.Auth0ClientId;
        }

        /// <summary>
        /// Gets the Auth0 audience, falling back to the default audience
        /// </summary>
        public string Auth0Audience
        {
            get => string.IsNullOrEmpty(_settings.Auth0Audience) 
                ? "https://identity.faxplatform.example/api/v2/" 
                : _settings.Auth0Audience;
        }

        /// <summary>
        /// Gets the message API base URL, falling back to the default URL
        /// </summary>
        public string MessageApiBaseUrl
        {
            get => string.IsNullOrEmpty(_settings.MessageApiBaseUrl) 
                ? "https://api.faxplatform.example/message-api/" 
                : _settings.MessageApiBaseUrl;
        }

        /// <summary>
        /// Gets the account API base URL, falling back to the default URL
        /// </summary>
        public string AccountApiBaseUrl
        {
            get => string.IsNullOrEmpty(_settings.AccountApiBaseUrl) 
                ? "https://api.faxplatform.example/account-api/" 
                : _settings.AccountApiBaseUrl;
        }

        /// <summary>
        /// Updates the token and expiry date
        /// </summary>
        public void UpdateToken(string token, DateTimeOffset expiry)
        {
            var operationId = Guid.NewGuid().ToString();
            LoggingService.Info("SettingsService", operationId, "Updating token, new expiry: {0}", expiry);
            _settings.Token = EncryptToken(token);
            _settings.TokenExpiry = expiry;
            SaveSettings();
        }

        /// <summary>
        /// Encrypts the token using Windows Data Protection API
        /// </summary>
        private static string EncryptToken(string plainText)
        {
            // Empty input stays empty instead of being encrypted, which matches the empty check in
            // DecryptToken.
            if (string.IsNullOrEmpty(plainText))
            {
                return string.Empty;
            }
            
            // With CurrentUser scope, only the same Windows user can decrypt the value. The
            // protected bytes are stored as base64 text.
            var encryptedBytes = System.Security.Cryptography.ProtectedData.Protect(
                System.Text.Encoding.UTF8.GetBytes(plainText), null,
                System.Security.Cryptography.DataProtectionScope.CurrentUser);
            
            return Convert.ToBase64String(encryptedBytes);
        }

        /// <summary>
        /// Decrypts the token using Windows Data Protection API
        /// </summary>
        private static string DecryptToken(string encryptedText)
        {
            if (string.IsNullOrEmpty(encryptedText))
            {
                return string.Empty;
            }
            
            try
            {
                // A value that is not valid base64, or was protected for another user, fails here.
                var encryptedBytes = Convert.FromBase64String(encryptedText);
                var decryptedBytes = System.Security.Cryptography.ProtectedData.Unprotect(encryptedBytes, null,
                    System.Security.Cryptography.DataProtectionScope.CurrentUser);
                return System.Text.Encoding.UTF8.GetString(decryptedBytes);
            }
            catch
            {
                // If decryption fails, return the original text (for backward compatibility)
                return encryptedText;
            }
        }

        /// <summary>
        /// Clears the token and expiry date
        /// </summary>
        public void ClearToken()
        {
            _settings.Token = string.Empty;
            // MinValue rather than the current time, so the cleared state reads as expired
            // whatever the clock says.
            _settings.TokenExpiry = DateTimeOffset.MinValue;
            SaveSettings();
        }
    }

    /// <summary>
    /// Application settings model
    /// </summary>
    public class AppSettings
    {
        /// <summary>
        /// Gets or sets the authentication token (encrypted)
        /// </summary>
        [JsonPropertyName("Token")]
        public string Token { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the token expiry date
        /// </summary>
        [JsonPropertyName("TokenExpiry")]
        public DateTimeOffset TokenExpiry { get; set; } = DateTimeOffset.Now;
        
        /// <summary>
        /// Gets or sets the Auth0 domain
        /// </summary>
        [JsonPropertyName("Auth0Domain")]
        public string Auth0Domain { get; set; } = "auth.faxservice.example";
        
        /// <summary>
        /// Gets or sets the Auth0 client ID
        /// </summary>
        [JsonPropertyName("Auth0ClientId")]
        public string Auth0ClientId { get; set; } = "YOUR_AUTH0_CLIENT_ID";
        
        /// <summary>
        /// Gets or sets the Auth0 audience
        /// </summary>
        [JsonPropertyName("Auth0Audience")]
        public string Auth0Audience { get; set; } = "https://identity.faxplatform.example/api/v2/";
        
        /// <summary>
        /// Gets or sets the message API base URL
        /// </summary>
        [JsonPropertyName("MessageApiBaseUrl")]
        public string MessageApiBaseUrl { get; set; } = "https://api.faxplatform.example/message-api/";
        
        /// <summary>
        /// Gets or sets the account API base URL
        /// </summary>
        [JsonPropertyName("AccountApiBaseUrl")]
        public string AccountApiBaseUrl { get; set; } = "https://api.faxplatform.example/account-api/";
    }
}
