/*
 * Acts as the main window's view model. It watches the print driver's Print folder for new TIF
 * files, renames each arriving file to the fixed Constants.DocumentName, and switches the page
 * shown by replacing CurrentContentViewModel. Navigation comes from relay commands and from
 * WeakReferenceMessenger messages. Page view models are resolved from
 * App.Current.Locator.ServiceProvider, and data moves between them by assigning properties, such
 * as recipients into the confirmation page and fax numbers into the send page. IsComposeEnable and
 * IsSendingFaxRunning track whether a printed document is waiting and whether a send has been
 * started.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using velneTo.DataAcessLayer;
using velneTo.Services;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;

namespace velneTo.ViewModel
{
    partial class HomeViewModel : BaseViewModel
    {
        /// <summary>
        /// The source generator turns each annotated field into a public property (AppVersion,
        /// IsSendingFaxRunning and so on) that raises change notification when set.
        /// </summary>
        [ObservableProperty]
        string _appVersion = string.Empty;

        [ObservableProperty]
        bool _isSendingFaxRunning;

        /// <summary>
        /// Holds the page currently shown; every navigation method works by assigning a resolved
        /// view model here.
        /// </summary>
        [ObservableProperty]
        BaseViewModel _currentContentViewModel;

        /// <summary>
        /// Set to true when a new document has been moved into place, and set to false when the
        /// folder is empty at startup or a send process ends.
        /// </summary>
        [ObservableProperty]
        private bool _isComposeEnable = true;

        /// <summary>
        /// The watcher created in the constructor; only its Created event is subscribed.
        /// </summary>
        private readonly FileSystemWatcher printdrivertempFolderWatcher;

        public HomeViewModel()
        {

            // The Print folder is created if missing, because the FileSystemWatcher constructor
            // throws when its path is missing. Only Created is handled, so a document renamed into
            // the folder does not trigger it.
            printdrivertempFolderWatcher = new System.IO.FileSystemWatcher(Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "zenbeRex Print Driver", "Print")).FullName, "*.TIF");
            // The handler runs on a watcher thread, not the UI thread, which is why it dispatches
            // before touching the window.
            printdrivertempFolderWatcher.Created += PrintdrivertempFolderWatcher_Created;
            printdrivertempFolderWatcher.EnableRaisingEvents = true;
            printdrivertempFolderWatcher.NotifyFilter =
                NotifyFilters.FileName |
                NotifyFilters.DirectoryName |
                NotifyFilters.Attributes |
                NotifyFilters.Size |
                NotifyFilters.LastWrite |
                NotifyFilters.LastAccess |
                NotifyFilters.CreationTime |
                NotifyFilters.Security;

            printdrivertempFolderWatcher.Filter = "*.TIF";

            // Each registration maps one message type to a navigation method and passes the
            // message's Value; only SendingFaxProcessEnd reads that value. Because the messenger
            // holds recipients weakly, registering does not keep this view model alive.
            WeakReferenceMessenger.Default.Register<NavigateToConfirmationPage>(this, (r, m) =>
            {
                NavigateToSendConfirmationPage(m.Value);
            });

            WeakReferenceMessenger.Default.Register<NavigateToSendFaxPage>(this, (r, m) =>
            {
                NavigateToSendFaxPage(m.Value);
            });

            WeakReferenceMessenger.Default.Register<NavigateToRecipientPage>(this, (r, m) =>
            {
                NavigateToRecipientPage(m.Value);
            });

            WeakReferenceMessenger.Default.Register<NavigateToSentPage>(this, (r, m) =>
            {
                NavigateToOutboxPage(m.Value);
            });


            //It's used for resettting the page after newfax jobs finished 
            WeakReferenceMessenger.Default.Register<SendingFaxProcessEndMessage>(this, (r, m) =>
            {
                SendingFaxProcessEnd(m.Value);
            });

            // The recipient page is the default start page; the check below may replace it with
            // the Outbox.
            CurrentContentViewModel = (RecipientViewModel)App.Current.Locator.ServiceProvider.GetService(typeof(RecipientViewModel));

            var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            AppVersion = $"Version {version?.Major}.{version?.Minor}.{version?.Build}.{version?.Revision}";

            // Runs before the folder check below, so that check sees the folder after any leftover
            // files have been renamed.
            GettingStarted();

            // Auto-navigate to Outbox if there are no TIFF files in the print folder
            try
            {
                var printFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "zenbeRex Print Driver", "Print");
                if (!Directory.Exists(printFolder) || Directory.GetFiles(printFolder, "*.tif").Length == 0)
                {
                    // No printed document waiting - go to Outbox
                    IsComposeEnable = false;
                    NavigateToOutboxPage(null);
                }
            }
            catch (Exception ex)
            {
                // Logs the failure, then still falls back to the Outbox with compose disabled.
                LoggingService.Error("HomeViewModel", Guid.NewGuid().ToString(), ex, "Error checking for TIFF files");
                // On error, try to navigate to Outbox anyway
                try
                {
                    IsComposeEnable = false;
                    NavigateToOutboxPage(null);
                }
                catch { /* ignore any errors */ }
            }
        }

        /// <summary>
        /// Renames every file already in the Print folder to Constants.DocumentName. Because each
        /// move first deletes whatever already has that name, several leftover files leave one
        /// document behind, the last one moved.
        /// </summary>
        private void GettingStarted()
        {
            // A fresh id per call groups the log entries of one invocation; the same pattern is
            // used in each method below.
            string LogId = Guid.NewGuid().ToString();
            try
            {
                var printFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "zenbeRex Print Driver", "Print");
                foreach (string file in Directory.GetFiles(printFolder))
                {
                    string filenpath = Path.Combine(Path.GetDirectoryName(file), Constants.DocumentName);
                    if (File.Exists(filenpath))
                    {
                        File.Delete(filenpath);
                    }
                    File.Move(file, filenpath);
                }

            }
            catch (Exception ex)
            {
                // An exception stops the loop, so any files not yet reached stay under their old
                // names; only the message is logged.
                LoggingService.Error("HomeViewModel", LogId, ex.Message);
            }

        }

        /// <summary>
        /// Reacts to a new TIF in the Print folder. It raises the window, waits until the file can
        /// be opened exclusively and is non-empty, then waits until its size stops changing. After
        /// that it renames the file to the fixed document name, resets the recipient page and shows
        /// it with compose enabled. Either failed wait logs the problem and leaves the file where
        /// it is.
        /// </summary>
        private void PrintdrivertempFolderWatcher_Created(object sender, FileSystemEventArgs e)
        {
            string LogId = Guid.NewGuid().ToString();

            try
            {
                
                // Bring window to front when new document arrives
                // Must dispatch to UI thread since FileSystemWatcher runs on background thread
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // Dispatcher.Invoke is synchronous, so the file checks below start only after
                    // the window has been raised.
                    BringToFront(Application.Current.MainWindow);
                });

                // The target sits in the same folder as the new file, under the shared document
                // name.
                string filenpath = Path.Combine(Path.GetDirectoryName(e.FullPath), Constants.DocumentName);

                if (!WaitForFileReady(e.FullPath))
                {
                    LoggingService.Error("HomeViewModel", LogId, "File not ready after timeout: " + e.FullPath);
                    return;
                }

                if (!WaitForFileSizeStable(e.FullPath))
                {
                    LoggingService.Error("HomeViewModel", LogId, "File size never stabilized: " + e.FullPath);
                    return;
                }



                // File.Move without an overwrite flag throws if the destination exists, so any
                // earlier document is deleted first.
                if (File.Exists(filenpath))
                {
                    File.Delete(filenpath);
                }
                File.Move(e.FullPath, filenpath);
                var instance = (RecipientViewModel)App.Current.Locator.ServiceProvider.GetService(typeof(RecipientViewModel));
                // Resets the recipient page with true, unlike SendingFaxProcessEnd, which passes
                // false.
                instance.Cleanup(true);
                IsComposeEnable = true;
                CurrentContentViewModel = instance;
            }
            catch (Exception ex)
            {
                // Any failure in the sequence is shown to the user and logged; the file stays
                // wherever the failure left it.
                MessageBox.Show("Error: " + ex.Message);
                LoggingService.Error("HomeViewModel", LogId, ex.Message);
            }
        }

        /// <summary>
        /// Does nothing for a null window. A minimized window is restored first, since Activate
        /// alone does not un-minimize it.
        /// </summary>
        public void BringToFront(Window? window)
        {
            if (window == null)
                return;

            if (window.WindowState == WindowState.Minimized)
                window.WindowState = WindowState.Normal;

            window.Show();
            window.Activate();
            window.Topmost = true;  // Force above other windows
            window.Topmost = false; // Release TopMost to allow normal z-order
            window.Focus();
        }

        /// <summary>
        /// Polls the length every 250 ms and returns true once the same length has been seen for at
        /// least stableMs since it last changed. Example: lengths 0, 500, 900, then 900 held from
        /// t=750 ms succeed at the first poll at or after t=2750 ms. It returns false if the 30 s
        /// deadline passes first.
        /// </summary>
        private bool WaitForFileSizeStable(
            string filePath,
            int stableMs = 2000,
            int timeoutMs = 30000)
        {
            DateTime deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);

            // Starting at -1 makes the first successful read count as a change, which sets the
            // start of the stable period.
            long lastSize = -1;
            DateTime stableSince = DateTime.MinValue;

            while (DateTime.UtcNow < deadline)
            {
                try
                {
                    // FileNotFoundException derives from IOException, so a missing file is caught
                    // below and polling continues.
                    long size = new FileInfo(filePath).Length;

                    if (size == lastSize)
                    {
                        if ((DateTime.UtcNow - stableSince).TotalMilliseconds >= stableMs)
                            return true;
                    }
                    else
                    {
                        lastSize = size;
                        stableSince = DateTime.UtcNow;
                    }
                }
                catch (IOException)
                {
                    // File may not exist yet – keep waiting
                }

                Thread.Sleep(250);
            }

            return false; // timed out
        }

        /// <summary>
        /// Retries IsFileReady every 300 ms until 10 s have elapsed, which is about 34 attempts,
        /// and returns true on the first success.
        /// </summary>
        private bool WaitForFileReady(string filePath, int timeoutMs = 10000, int retryIntervalMs = 300)
        {
            Stopwatch sw = Stopwatch.StartNew();

            while (sw.ElapsedMilliseconds < timeoutMs)
            {
                if (IsFileReady(filePath))
                    return true;

                Thread.Sleep(retryIntervalMs);
            }

            return false; // timed out
        }

        /// <summary>
        /// A file counts as ready only if it exists, can be opened for read/write with
        /// FileShare.None (which fails while another process holds a handle on it) and has length
        /// above zero. An empty file, a locked file or an access denial all return false.
        /// </summary>
        private bool IsFileReady(string filePath)
        {
            try
            {
                if (!File.Exists(filePath))
                    return false;

                // The using block closes the handle at once, so the later move is not blocked by
                // this check.
                using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    return stream.Length > 0;
                }
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }


        /// <summary>
        /// Clears both flags on every end message. Only a boxed true also resets the recipient
        /// page; null, false or non-bool values do nothing more.
        /// </summary>
        private void SendingFaxProcessEnd(object value)
        {
            string LogId = Guid.NewGuid().ToString();
            try
            {
                IsSendingFaxRunning = false;
                IsComposeEnable = false;
                if (value != null && value is bool && (bool)value)
                {
                    var instance = (RecipientViewModel)App.Current.Locator.ServiceProvider.GetService(typeof(RecipientViewModel));
                    if (instance != null)
                    {
                        instance.Cleanup(false);
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingService.Error("HomeViewModel", LogId, ex.Message);
            }
        }

        /// <summary>
        /// Builds the send page's number list from the recipient page by joining dial code and
        /// number with nothing between them; for example, dial code "44" and phone "2071234567"
        /// give "442071234567". The page is shown before SendFax is called, and IsSendingFaxRunning
        /// is set only after SendFax returns without throwing.
        /// </summary>
        private void NavigateToSendFaxPage(object value)
        {
            string LogId = Guid.NewGuid().ToString();

            try
            {

                var instance = (SendFaxViewModel)App.Current.Locator.ServiceProvider.GetService(typeof(SendFaxViewModel));
                var recipientInstance = (RecipientViewModel)App.Current.Locator.ServiceProvider.GetService(typeof(RecipientViewModel));
                if (recipientInstance != null && instance != null)
                {
                    // A new list replaces any numbers left over from an earlier send.
                    instance.FaxNumbers = new System.Collections.Generic.List<string>();
                    foreach (var recipient in recipientInstance.Recipients)
                    {
                        instance.FaxNumbers.Add($"{recipient.CountryCode.DialCode}{recipient.PhoneNumber}");
                    }
                }
                CurrentContentViewModel = instance;
                instance.SendFax();
                IsSendingFaxRunning = true;
            }
            catch (Exception ex)
            {
                LoggingService.Error("HomeViewModel", LogId, ex.Message);
            }
        }

        private void NavigateToRecipientPage(object value)
        {
            string LogId = Guid.NewGuid().ToString();

            try
            {

                var instance = (RecipientViewModel)App.Current.Locator.ServiceProvider.GetService(typeof(RecipientViewModel));
                CurrentContentViewModel = instance;
            }
            catch (Exception ex)
            {
                LoggingService.Error("HomeViewModel", LogId, ex.Message);
            }
        }

        private void NavigateToContacts(object value)
        {
            string LogId = Guid.NewGuid().ToString();

            try
            {

                var instance = (ContactsViewModel)App.Current.Locator.ServiceProvider.GetService(typeof(ContactsViewModel));
                CurrentContentViewModel = instance;
            }
            catch (Exception ex)
            {
                LoggingService.Error("HomeViewModel", LogId, ex.Message);
            }
        }

        /// <summary>
        /// Acts only when the recipient page is the one currently shown; otherwise nothing changes
        /// and the current page stays. It assigns the recipients and the cover page title, or
        /// "None" when no cover page is included, then shows the confirmation page.
        /// </summary>
        private void NavigateToSendConfirmationPage(object value)
        {
            string LogId = Guid.NewGuid().ToString();

            try
            {

                var instance = (SendConfirmationViewModel)App.Current.Locator.ServiceProvider.GetService(typeof(SendConfirmationViewModel));
                var current = CurrentContentViewModel as RecipientViewModel;
                if (current != null && instance != null)
                {
                    instance.Recipients = current.Recipients;
                    if (current.IncludeCoverPage)
                    {
                        instance.SelectedCoverPage = current.SelectedTemplate.Title;
                    }
                    else
                    {
                        instance.SelectedCoverPage = "None";
                    }
                    instance.Recipients = current.Recipients;
                    if (current.IncludeCoverPage)
                    {
                        instance.SelectedCoverPage = ((RecipientViewModel)CurrentContentViewModel).SelectedTemplate.Title;
                    }
                    CurrentContentViewModel = instance;
                }
            }
            catch (Exception ex)
            {
                LoggingService.Error("HomeViewModel", LogId, ex.Message);
            }
        }

        /// <summary>
        /// Exposed as OpenRecipientPageCommand. It gives the recipient page a new empty collection
        /// before showing it, so the page starts with no recipients.
        /// </summary>
        [RelayCommand]
        void OpenRecipientPage()
        {
            string LogId = Guid.NewGuid().ToString();

            try
            {
                var recipientInstance = (RecipientViewModel)App.Current.Locator.ServiceProvider.GetService(typeof(RecipientViewModel));
                recipientInstance.Recipients = new System.Collections.ObjectModel.ObservableCollection<Model.Recipient>();
                NavigateToRecipientPage(null);
            }
            catch (Exception ex)
            {
                LoggingService.Error("HomeViewModel", LogId, ex.Message);
            }
        }


        /// <summary>
        /// Exposed as OpenOutboxCommand; the value passed to the navigation method is unused.
        /// </summary>
        [RelayCommand]
        void OpenOutbox()
        {
            string LogId = Guid.NewGuid().ToString();

            try
            {
                NavigateToOutboxPage(null);
            }
            catch (Exception ex)
            {
                LoggingService.Error("HomeViewModel", LogId, ex.Message);
            }
        }

        [RelayCommand]
        void OpenContacts()
        {
            string LogId = Guid.NewGuid().ToString();

            try
            {
                NavigateToContacts(null);
            }
            catch (Exception ex)
            {
                LoggingService.Error("HomeViewModel", LogId, ex.Message);
            }
        }

        /// <summary>
        /// Logs the user out in order: it clears the stored token and cached subscriptions, deletes
        /// the WebView2 data folder, starts a new copy of the running executable, then shuts this
        /// instance down. If the executable path cannot be read, the app only shuts down.
        /// </summary>
        [RelayCommand]
        void Logout()
        {
            string LogId = Guid.NewGuid().ToString();

            try
            {
                // Clear all authentication state
                SettingsService.Instance.ClearToken();
                FaxRepository.ClearCachedSubscriptions();

                // Clear WebView2 cache to remove dynamic codes
                try
                {
                    var webView2DataPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "zenbeRex Print Driver", "EBWebView");
                    if (System.IO.Directory.Exists(webView2DataPath))
                    {
                        // The recursive delete removes the whole folder tree; a failure is only
                        // logged as a warning and does not stop the logout.
                        System.IO.Directory.Delete(webView2DataPath, true);
                    }
                }
                catch (Exception webViewEx)
                {
                    LoggingService.Warning("HomeViewModel", LogId, "Could not clear WebView2 cache: {0}", webViewEx.Message);
                }

                LoggingService.Info("HomeViewModel", LogId, "User logged out, restarting application");

                // Restart the application to return to the login screen
                var exePath = Process.GetCurrentProcess().MainModule?.FileName;
                if (!string.IsNullOrEmpty(exePath))
                {
                    Process.Start(exePath);
                }
                Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                LoggingService.Error("HomeViewModel", LogId, ex.Message);
            }
        }
        /// <summary>
        /// Shows the Outbox page; the value argument is ignored, so callers pass null or the
        /// message value.
        /// </summary>
        private void NavigateToOutboxPage(object value)
        {
            string LogId = Guid.NewGuid().ToString();

            try
            {

                var instance = (OutboxViewModel)App.Current.Locator.ServiceProvider.GetService(typeof(OutboxViewModel));
                CurrentContentViewModel = instance;
            }
            catch (Exception ex)
            {
                LoggingService.Error("HomeViewModel", LogId, ex.Message);
            }
        }

    }
}
