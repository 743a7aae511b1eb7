/*
 * Opens the sign-in window with its view model from the service provider, preset with the error to
 * show and whether it is a licence issue.
 */
using System.Windows;
using velneTo.ViewModel;

namespace velneTo.View
{
    public partial class LoginView : Window
    {
        public LoginView(string error, bool isLicenseIssue)
        {
            InitializeComponent();
            var viewModel = (LoginViewModel)App.Current.Locator.ServiceProvider.GetService(typeof(LoginViewModel));
            viewModel.ErrorMessage = error;
            viewModel.IsLicenseIssue = isLicenseIssue;
            DataContext = viewModel;
        }
    }
}
