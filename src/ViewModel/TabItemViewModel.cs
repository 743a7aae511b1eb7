/*
 * Tab entry with a fixed label and a selection flag that raises change notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace velneTo.ViewModel
{
    public partial class TabItemViewModel : ObservableObject
    {
        [ObservableProperty] private bool _isSelected;
        public string Label { get; set; } = string.Empty;
    }
}
