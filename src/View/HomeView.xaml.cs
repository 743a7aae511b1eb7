/*
 * Opens the main window and takes its HomeViewModel from the app's service provider as data
 * context.
 */
using System.Windows;
using velneTo.ViewModel;

namespace velneTo.View
{
    public partial class HomeView : Window
    {
        public HomeView()
        {
            InitializeComponent();
            DataContext = App.Current.Locator.ServiceProvider.GetService(typeof(HomeViewModel));
        }
    }
}
