using System.Windows.Controls;

namespace velneTo.View;

/// <summary>
/// The compose page: recipients, cover page and its fields.
/// </summary>
public partial class RecipientView : UserControl
{
    public RecipientView()
    {
        InitializeComponent();
    }
}
