using System.Windows.Controls;

namespace velneTo.View;

/// <summary>
/// Interaction logic for ContactsView.xaml
/// </summary>
public partial class ContactsView : UserControl
{
    /// <summary>
    /// Builds the control from its XAML; the markup defines the layout.
    /// </summary>
    public ContactsView()
    {
        InitializeComponent();
    }
}
