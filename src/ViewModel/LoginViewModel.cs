using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using velneTo.Services;

namespace velneTo.ViewModel
{
    /// <summary>
    /// Shown when sign-in at startup failed. Signing in again runs the App's own sign-in and
    /// opens the home window when it succeeds.
    /// </summary>
    public partial class LoginViewModel : BaseViewModel
    {
        [ObservableProperty] private string _errorMessage = string.Empty;
        [ObservableProperty] private bool _isLicenseIssue;

        [RelayCommand]
        private async Task SignIn()
        {
            var req = Guid.NewGuid().ToString();
            try
            {
                var error = await App.Current.SignInAsync();
                if (error == null)
                {
                    App.Current.OnLogin();
                    return;
                }
                ErrorMessage = error;
                IsLicenseIssue = error.Contains("subscription");
            }
            catch (Exception ex)
            {
                LoggingService.Error("LoginViewModel", req, ex, "Sign-in failed");
                ErrorMessage = ex.Message;
            }
        }
    }
}
