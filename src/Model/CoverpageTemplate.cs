using CommunityToolkit.Mvvm.ComponentModel;

namespace velneTo.Model;

/// <summary>
/// A cover page template from the Cover Pages folder. Only IsSelected raises change notifications.
/// </summary>
public partial class CoverpageTemplate : ObservableObject
{
    [ObservableProperty]
    private bool _isSelected;

    public string Title { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string FilePath { get; set; } = string.Empty;
    public string ThumbnailFilePath { get; set; } = string.Empty;
    public string AccentColor { get; set; } = string.Empty;
    public string[] PreviewLines { get; set; } = Array.Empty<string>();
}
