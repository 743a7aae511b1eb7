using System.Windows;
using System.Windows.Controls;

namespace velneTo.View;

/// <summary>
/// Interaction logic for OutboxView.xaml
/// </summary>
public partial class OutboxView : UserControl
{
    /// <summary>
    /// Builds the control from its XAML; the markup defines the layout.
    /// </summary>
    public OutboxView()
    {
        InitializeComponent();
    }
}
