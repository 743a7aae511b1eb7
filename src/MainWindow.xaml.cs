using System.Windows;

namespace velneTo;

/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow : Window
{
    /// <summary>
    /// Builds the window from its XAML; the markup defines the layout.
    /// </summary>
    public MainWindow()
    {
        InitializeComponent();
    }
}
