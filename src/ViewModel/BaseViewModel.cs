using CommunityToolkit.Mvvm.ComponentModel;

namespace velneTo.ViewModel
{
    /// <summary>
    /// Base of every view model: change notification through ObservableObject.
    /// </summary>
    public partial class BaseViewModel : ObservableObject
    {
    }
}
