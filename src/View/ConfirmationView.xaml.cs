using System.Windows.Controls;

namespace velneTo.View;

/// <summary>
/// Interaction logic for ConfirmationView.xaml
/// </summary>
public partial class ConfirmationView : UserControl    
{
    /// <summary>
    /// Builds the control from its XAML; the markup defines the layout.
    /// </summary>
    public ConfirmationView()
    {
        InitializeComponent();
    }
}
