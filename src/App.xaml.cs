/*
 * Runs the desktop client's startup and shutdown for a single running instance. The constructor
 * sets up logging, the per-user folders and crash handlers. The Startup handler then claims a
 * named mutex and loads the theme. OnStartup shows a splash window and uses SignInAsync to choose
 * between the home and login windows, and CheckOutboundSubscription makes an active outbound fax
 * subscription a condition of success. On exit, the instance that owns the mutex empties the print
 * folder.
 */
using velneTo.DataAcessLayer;
using velneTo.Services;
using velneTo.View;
using NLog;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using static velneTo.Services.LoggingService;

namespace velneTo;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : System.Windows.Application
{
    /// <summary>
    /// Set only on the failed sign-in path of OnStartup; OnLogin closes it, so OnLogin expects that
    /// path to have run first.
    /// </summary>
    private LoginView loginView;
    /// <summary>
    /// This field and the three after it are created in OnStartup before SignInAsync runs, and
    /// SignInAsync depends on them being set.
    /// </summary>
    private velneTo.Services.Auth0Service _auth0Service;
    private SplashView splashView;
    private velneTo.Services.CredentialService _credentialService;
    private velneTo.Services.SettingsService _settingsService;
    private velneTo.DataAcessLayer.IFaxRepository _faxRepository;

    /// <summary>
    /// Kept in a static field so the mutex stays referenced for the whole life of the process,
    /// which keeps the instance lock held.
    /// </summary>
    private static System.Threading.Mutex _mutex;
    /// <summary>
    /// Set by the mutex constructor in App_Startup; true only when this process created the named
    /// mutex.
    /// </summary>
    private static bool _isMainInstance;

    public App()
    {
        // Setup NLog before anything else
        NLog.LogManager.Setup().LoadConfigurationFromFile("NLog.config", optional: true);
        
        // Each log call here takes a fresh GUID as its operation id, so these startup entries are
        // not linked to one another.
        LoggingService.Info("App", Guid.NewGuid().ToString(), "Application starting...");
        
        // Ensure application folders exist
        EnsureAppFolders();
        
        // Log unhandled exceptions from any thread
        AppDomain.CurrentDomain.UnhandledException += (s, ex) =>
        {
            LoggingService.Error("App", Guid.NewGuid().ToString(), ex.ExceptionObject?.ToString() ?? "Unknown crash");
        };
        
        // log UI thread exceptions
        DispatcherUnhandledException += (s, ex) =>
        {
            LoggingService.Error("App", Guid.NewGuid().ToString(), ex.Exception, "Dispatcher unhandled exception");
            // Marking the exception handled keeps the application running after a UI-thread
            // exception instead of terminating it.
            ex.Handled = true;
        };
        
        // log async/Task exceptions
        System.Threading.Tasks.TaskScheduler.UnobservedTaskException += (s, ex) =>
        {
            LoggingService.Error("App", Guid.NewGuid().ToString(), ex.Exception, "Unobserved task exception");
        };
        
        // Load settings at startup
        var settings = Services.SettingsService.Instance;
        LoggingService.Info("App", Guid.NewGuid().ToString(), "Settings loaded. Token expiry: {0}", settings.TokenExpiry);
        
        // WPF raises Startup from base.OnStartup, so App_Startup runs inside OnStartup before that
        // method's own instance check.
        Startup += new System.Windows.StartupEventHandler(App_Startup);
        Exit += new System.Windows.ExitEventHandler(Application_Exit);
        
    }
    
    private Services.ServiceLocator locator;
    public Services.ServiceLocator Locator
    {
        get
        {
            // Created on first access and then reused for every later read.
            if (locator == null)
            {
                locator = new Services.ServiceLocator();
            }
            return locator;
        }
    }

    /// <summary>
    /// Application startup event handler to ensure single instance
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    void App_Startup(object sender, StartupEventArgs e)
    {
        _mutex = new System.Threading.Mutex(true, "velneTo_SingleInstance", out _isMainInstance);

        if (!_isMainInstance)
        {
            // Shutdown does not stop OnStartup from continuing, which is why OnStartup checks
            // _isMainInstance again.
            Shutdown();
            return;
        }
        var appResources = Application.LoadComponent(new System.Uri(@".\View\Common\Theme.xaml", UriKind.Relative)) as
            ResourceDictionary;

        var mergedDictionaries = Resources.MergedDictionaries;
        // Any dictionaries merged from XAML are removed, so the loaded theme becomes the only
        // merged dictionary; if loading returns null, none remain.
        if (mergedDictionaries.Count > 0)
            mergedDictionaries.Clear();
        
        if (appResources != null)
            mergedDictionaries.Add(appResources);
    }

    /// <summary>
    ///  Application exit event handler to clear printed files
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    void Application_Exit(object sender, ExitEventArgs e)
    {
        try
        {
            // Only the instance that owns the mutex clears the folder, so a rejected second
            // instance cannot delete files the running instance still needs.
            if (_isMainInstance)
            {
                var printFolder = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "zenbeRex Print Driver",
                    "Print");

                // Only files directly inside the print folder are deleted; subfolders are left in
                // place.
                var files = Directory.GetFiles(printFolder);
                foreach (var file in files)
                {
                    File.Delete(file);
                }
            }
        }
        catch (Exception ex)
        {
        }
    }

    protected override async void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        // App_Startup has already called Shutdown when another instance owns the mutex.
        if (!_isMainInstance)
            return;

        MainWindow = splashView = new SplashView();
        MainWindow.Show();
        App.Current.MaximisedWindow();

        _credentialService = new velneTo.Services.CredentialService();
        _auth0Service = new velneTo.Services.Auth0Service();
        _settingsService = velneTo.Services.SettingsService.Instance;
        _faxRepository = new velneTo.DataAcessLayer.FaxRepository();

        // Check for stored Auth0 session
        string error = await SignInAsync();

        // The new window is shown before the splash is closed, so at least one window stays open
        // throughout the switch.
        if (error == null)
        {
            MainWindow = new HomeView();
            MainWindow.Show();
            App.Current.MaximisedWindow();
            splashView.Close();
        }
        else
        {
            // string.Contains is case-sensitive here. The subscription error from
            // CheckOutboundSubscription contains lowercase "subscription", so it sets this flag to
            // true, while an Auth0 failure message usually does not.
            bool isLicenseIssue = error?.Contains("subscription") ?? false;
            MainWindow = loginView = new LoginView(error, isLicenseIssue);
            MainWindow.Show();
            splashView.Close();
            App.Current.MaximisedWindow();
        }
    }

    /// <summary>
    /// Tries two paths in order: first an unexpired stored token, then an interactive Auth0 login
    /// if there is no usable token or subscriptions fail to load. It returns null on success, or a
    /// message that OnStartup passes to LoginView.
    /// </summary>
    internal async Task<string> SignInAsync()
    {
        // Returns null if login is successful, otherwise returns an error message
        try
        {
            var operationId = Guid.NewGuid().ToString();
            
            // Check if we have a valid stored token (not expired)
            if (!string.IsNullOrEmpty(_settingsService.Token) && !_settingsService.IsTokenExpired())
            {
                LoggingService.Info("LoginViewModel", operationId, "Valid token found, attempting to load subscriptions");
                
                // Try to load subscriptions with the existing token
                if (await _faxRepository.GetSubscriptionsAsync())
                {
                    LoggingService.Info("LoginViewModel", operationId, "Subscriptions loaded successfully. Count: {0}", _faxRepository.Subscriptions?.Count ?? 0);
                    // A valid token is not enough; signing in also fails when there is no active
                    // outbound subscription.
                    var error = CheckOutboundSubscription();
                    if (error != null)
                        return error;
                    return null; // Success - continue to HomeView
                }
                else
                {
                    LoggingService.Warning("LoginViewModel", operationId, "Subscriptions failed to load, falling back to login");
                }
            }

            LoggingService.Info("LoginViewModel", operationId, "Starting Auth0 login");
            var result = await _auth0Service.LoginAsync();
            
            if (result.Success)
            {
                LoggingService.Info("LoginViewModel", operationId, "Auth0 login successful for user: {0}", result.Email);

                // The token is stored before subscriptions are fetched, so later calls to this
                // method find it through Token and IsTokenExpired.
                _settingsService.UpdateToken(result.AccessToken, result.ExpiresAt);
                LoggingService.Info("LoginViewModel", operationId, "Token saved, expires at: {0}", result.ExpiresAt);
                
                if (await _faxRepository.GetSubscriptionsAsync())
                {
                    LoggingService.Info("LoginViewModel", operationId, "Subscriptions loaded successfully. Count: {0}", _faxRepository.Subscriptions?.Count ?? 0);
                }
                else
                {
                    LoggingService.Warning("LoginViewModel", operationId, "Failed to load subscriptions");
                }
                // This check runs even if the fetch above failed, in which case it works on
                // whatever the static cache holds; a null cache produces the subscription error.
                var error = CheckOutboundSubscription();
                if (error != null)
                    return error;
                return null; // Success - continue to HomeView
            }
            else
            {
                LoggingService.Warning("LoginViewModel", operationId, "Auth0 login failed: {0}", result.ErrorMessage);
                // If Auth0 reports failure with no message, this generic text is returned instead.
                return result.ErrorMessage ?? "Login failed. Please try again.";
            }
        }
        catch (Exception ex)
        {
            LoggingService.Error("LoginViewModel", Guid.NewGuid().ToString(), ex, "Exception during Auth0 login");
            return $"An error occurred: {ex.Message}";
        }
    }

    private string CheckOutboundSubscription()
    {
        // Check if there's an active FAX_OUTBOUND subscription
        var subscriptions = DataAcessLayer.FaxRepository.CachedSubscriptions;
        // Matching ignores case. For example, one entry with Status "active", SubscriptionType
        // "fax_outbound" and SubscriptionId "S1" passes, and the method returns null.
        var outboundSubscription = subscriptions?.FirstOrDefault(s =>
            string.Equals(s.Status, "ACTIVE", StringComparison.OrdinalIgnoreCase) &&
            string.Equals(s.SubscriptionType, "FAX_OUTBOUND", StringComparison.OrdinalIgnoreCase));

        // This fails when no entry matches, and also when the first match has a null or empty
        // SubscriptionId.
        if (string.IsNullOrEmpty(outboundSubscription?.SubscriptionId))
        {
            LoggingService.Error("App", Guid.NewGuid().ToString(), "No active FAX_OUTBOUND subscription found");
            // The stored token is cleared, so the next start skips the stored-token path and goes
            // straight to Auth0 login.
            _settingsService.ClearToken();
            
            // Delete EBWebView folder to clear browser cache/authentication
            var ebWebViewPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "zenbeRex Print Driver", "EBWebView");
            
            try
            {
                if (System.IO.Directory.Exists(ebWebViewPath))
                {
                    System.IO.Directory.Delete(ebWebViewPath, recursive: true);
                }
            }
            catch
            {
                // Silently fail
            }
            
            // The lowercase word "subscription" in this message is what makes OnStartup flag it as
            // a license issue.
            return "Outbound fax subscription is required to use this application. Please sign up for a plan at https://portal.fax-provider.example/ ";
        }

        return null;
    }

    private void EnsureAppFolders()
    {
        var operationId = Guid.NewGuid().ToString();
        var baseFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "zenbeRex Print Driver");

        var folders = new[]
        {
            "Cover Pages",
            "Logs",
            "Print",
            "Settings"
        };

        try
        {
            foreach (var folder in folders)
            {
                var fullPath = Path.Combine(baseFolder, folder);
                if (!Directory.Exists(fullPath))
                {
                    Directory.CreateDirectory(fullPath);
                    LoggingService.Info("App", operationId, "Created folder: {0}", fullPath);
                }
            }
            var coverPagesPath = Path.Combine(baseFolder, "Cover Pages");
            // Only top-level .html and .png files are counted when deciding whether templates are
            // needed.
            var hasHtmlFiles = Directory.GetFiles(coverPagesPath, "*.html").Length != 0;
            var hasImageFiles = Directory.GetFiles(coverPagesPath, "*.png").Length != 0;

            // Templates are copied unless both kinds are already present. For example, a folder
            // holding only a.html has no .png, so the templates are copied.
            if (!(hasHtmlFiles && hasImageFiles))
            {
                var sourceTemplatesPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Cover Pages");
                if (Directory.Exists(sourceTemplatesPath))
                {
                    var templateFiles = Directory.GetFiles(sourceTemplatesPath);
                    foreach (var sourceFile in templateFiles)
                    {
                        var fileName = Path.GetFileName(sourceFile);
                        var destFile = Path.Combine(coverPagesPath, fileName);
                        // Files that already exist are never overwritten, so user-edited cover
                        // pages survive the copy.
                        if (File.Exists(destFile))
                            continue;
                        File.Copy(sourceFile, destFile);
                        LoggingService.Info("App", operationId, "Copied cover page template: {0}", fileName);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // One failure stops the remaining folder and template steps, but startup continues.
            LoggingService.Error("App", operationId, ex, "Failed to create application folders");
        }
    }

    /// <summary>
    /// Hides Application.Current with a typed version; the cast fails if the running application is
    /// not this class.
    /// </summary>
    public static App Current => (App)Application.Current;

    public void OnLogin()
    {
        try
        {
            // Shows the home window before closing the login window, so a window stays open and
            // HomeView becomes the main window.
            MainWindow = new HomeView();
            MainWindow.Show();
            loginView.Close();
        }
        catch (Exception)
        {
            throw;
        }
        
    }

    public void MaximisedWindow()
    {
        try
        {
            // Invoke runs the delegate synchronously on the UI thread, and exceptions rethrown
            // inside it reach the outer catch, where they are logged.
            this.Dispatcher.Invoke(() =>
            {
                try
                {
                    // Setting the window to minimized and then to normal, followed by Activate,
                    // brings it to the foreground in the normal, not maximized, state.
                    MainWindow.WindowState = WindowState.Minimized;
                    MainWindow.WindowState = WindowState.Normal;
                    MainWindow.Activate();
                }
                catch (Exception)
                {
                    throw;
                }

            });
        }
        catch (Exception ex)
        {
            LoggingService.Error("App", Guid.NewGuid().ToString(), ex, "Error maximizing window");
        }
    }

}
