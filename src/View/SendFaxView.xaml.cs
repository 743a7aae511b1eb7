/*
 * Code-behind for a WPF user control whose layout comes entirely from its XAML.
 */
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;

namespace velneTo.View
{
    public partial class SendFaxView : UserControl
    {
        public SendFaxView()
        {
            InitializeComponent();
        }
    }
}
