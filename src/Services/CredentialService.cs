using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;

namespace velneTo.Services
{
    /// <summary>
    /// Service for managing secure credential storage using Windows Credential Manager
    /// and local user settings for device-specific storage
    /// </summary>
    public class CredentialService
    {
        /// <summary>
        /// The password is stored in Windows Credential Manager under this target name. Reading,
        /// writing and deleting must all use the same value.
        /// </summary>
        private const string CredentialTarget = "zenbeRexLogin_UserCredentials";
        private readonly string _appDataFolder;
        private readonly string _settingsFile;

        /// <summary>
        /// Initializes the credential service with local storage directories
        /// </summary>
        public CredentialService()
        {
            // This folder is under roaming ApplicationData, unlike the LocalApplicationData
            // folders used by the other services.
            _appDataFolder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "zenbeRexLogin");
            _settingsFile = Path.Combine(_appDataFolder, "settings.json");
            
            // Ensure app data folder exists
            Directory.CreateDirectory(_appDataFolder);
        }

        /// <summary>
        /// Saves user credentials securely using Windows Credential Manager
        /// and stores settings locally for this device only
        /// </summary>
        /// <param name="email">User email address</param>
        /// <param name="password">User password</param>
        /// <param name="rememberDevice">Whether to remember this device</param>
        /// <returns>True if credentials were saved successfully</returns>
        public bool SaveCredentials(string email, string password, bool rememberDevice)
        {
            try
            {
                // Store user settings locally (device-specific)
                var settings = new UserSettings
                {
                    Email = email,
                    RememberDevice = rememberDevice,
                    LastLogin = DateTime.UtcNow
                };

                // The settings file holds only the email, the flag and the login time. The
                // password never goes into it.
                var json = JsonSerializer.Serialize(settings, new JsonSerializerOptions { WriteIndented = true });
                File.WriteAllText(_settingsFile, json);

                // The settings file is already written at this point. A failing credential write
                // therefore returns false while RememberDevice is already recorded as true.
                if (rememberDevice)
                {
                    // Store credentials securely in Windows Credential Manager
                    WriteCredential(CredentialTarget, email, password);
                }
                else
                {
                    // Remove stored credentials if user doesn't want to remember
                    DeleteCredential(CredentialTarget);
                }
                
                return true;
            }
            catch (Exception)
            {
                // Every failure, including a failed credential write, is reported only as false.
                return false;
            }
        }

        /// <summary>
        /// Loads saved user credentials
        /// </summary>
        /// <returns>Tuple containing email, password, and remember device setting</returns>
        public (string? email, string? password, bool rememberDevice) LoadCredentials()
        {
            try
            {
                if (!File.Exists(_settingsFile))
                {
                    return (null, null, false);
                }

                var json = File.ReadAllText(_settingsFile);
                var settings = JsonSerializer.Deserialize<UserSettings>(json);

                // When RememberDevice is false, the stored email is not returned either.
                if (settings == null || !settings.RememberDevice)
                {
                    return (null, null, false);
                }

                // Retrieve password from Windows Credential Manager
                var password = ReadCredential(CredentialTarget);

                // The password can be null when the settings say remember but the credential entry
                // is missing or unreadable.
                return (settings.Email, password, settings.RememberDevice);
            }
            catch (Exception)
            {
                return (null, null, false);
            }
        }

        /// <summary>
        /// Clears all saved credentials
        /// This should be called when a user logs out
        /// </summary>
        /// <returns>True if credentials were cleared successfully</returns>
        public bool ClearCredentials()
        {
            // The settings file is deleted first. If that delete throws, the credential entry is
            // left in place.
            try
            {
                // Delete local settings file
                if (File.Exists(_settingsFile))
                {
                    File.Delete(_settingsFile);
                }

                // Delete Windows Credential Manager entry
                DeleteCredential(CredentialTarget);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        // Windows Credential Manager P/Invoke declarations
        [DllImport("Advapi32.dll", EntryPoint = "CredWriteW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CredWrite([In] ref CREDENTIAL userCredential, [In] uint flags);

        [DllImport("Advapi32.dll", EntryPoint = "CredReadW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CredRead(string target, CRED_TYPE type, int reservedFlag, out IntPtr credentialPtr);

        [DllImport("Advapi32.dll", EntryPoint = "CredDeleteW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CredDelete(string target, CRED_TYPE type, int reservedFlag);

        [DllImport("Advapi32.dll", EntryPoint = "CredFree", SetLastError = true)]
        private static extern bool CredFree([In] IntPtr cred);

        /// <summary>
        /// Writes a credential to Windows Credential Manager
        /// </summary>
        private void WriteCredential(string target, string username, string password)
        {
            try
            {
                // Used only for the byte count: UTF-16 takes two bytes per character, so "abc"
                // gives 6.
                var passwordBytes = Encoding.Unicode.GetBytes(password);
                
                var credential = new CREDENTIAL
                {
                    Type = 1, // CRED_TYPE_GENERIC
                    TargetName = target,
                    UserName = username,
                    CredentialBlob = Marshal.StringToCoTaskMemUni(password),
                    CredentialBlobSize = (uint)passwordBytes.Length,
                    Persist = 2, // CRED_PERSIST_LOCAL_MACHINE
                    AttributeCount = 0,
                    Attributes = IntPtr.Zero
                };

                // The blob is the UTF-16 copy made by StringToCoTaskMemUni, so it matches the byte
                // count computed above.
                bool result = CredWrite(ref credential, 0);
                
                // Free the password blob
                Marshal.FreeCoTaskMem(credential.CredentialBlob);
                
                // The unmanaged copy is freed before the result check, so it is released on
                // success and on failure alike.
                if (!result)
                {
                    throw new Exception($"CredWrite failed with error: {Marshal.GetLastWin32Error()}");
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Reads a credential from Windows Credential Manager
        /// </summary>
        private string? ReadCredential(string target)
        {
            try
            {
                // A false return covers a missing entry as well as any other error, and both yield
                // null.
                if (!CredRead(target, CRED_TYPE.GENERIC, 0, out IntPtr credPtr))
                {
                    return null;
                }

                var credential = Marshal.PtrToStructure<CREDENTIAL>(credPtr);
                // The blob size is in bytes and each UTF-16 character takes two, so a 10-byte blob
                // yields 5 characters.
                string password = Marshal.PtrToStringUni(credential.CredentialBlob, (int)credential.CredentialBlobSize / 2) ?? string.Empty;
                
                // The buffer is allocated by CredRead, so it must be released with CredFree and
                // not through Marshal.
                CredFree(credPtr);
                return password;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Deletes a credential from Windows Credential Manager
        /// </summary>
        private void DeleteCredential(string target)
        {
            try
            {
                // The return value is ignored, so deleting an entry that does not exist counts as
                // success.
                CredDelete(target, CRED_TYPE.GENERIC, 0);
            }
            catch (Exception)
            {
                // Ignore errors when deleting (credential might not exist)
            }
        }

        // CREDENTIAL struct for P/Invoke
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct CREDENTIAL
        {
            /// <summary>
            /// Field order and types must mirror the native CREDENTIAL layout. LastWritten is read
            /// as a 64-bit value in place of the FILETIME structure.
            /// </summary>
            public uint Flags;
            public uint Type;
            public string TargetName;
            public string Comment;
            public long LastWritten;
            public uint CredentialBlobSize;
            public IntPtr CredentialBlob;
            public uint Persist;
            public uint AttributeCount;
            public IntPtr Attributes;
            public string TargetAlias;
            public string UserName;
        }

        /// <summary>
        /// Only the generic type is declared, and its value must equal the Type written in
        /// WriteCredential.
        /// </summary>
        private enum CRED_TYPE : uint
        {
            GENERIC = 1,
        }
    }

    /// <summary>
    /// User settings stored locally for device-specific remember behavior
    /// </summary>
    public class UserSettings
    {
        public string? Email { get; set; }
        public bool RememberDevice { get; set; }
        public DateTime LastLogin { get; set; }
    }
}
