using System.Windows;
using velneTo.ViewModel;

namespace velneTo.View
{
    public partial class PreviewCoverpageView : Window
    {
        public PreviewCoverpageView(string filePath)
        {
            InitializeComponent();
            var viewModel = new PreviewCoverPageViewModel(filePath);
            DataContext = viewModel;
            // WebBrowser has no bindable content, so the page's HTML is handed to it here.
            Browser.NavigateToString(viewModel.HtmlContent);
        }
    }
}
