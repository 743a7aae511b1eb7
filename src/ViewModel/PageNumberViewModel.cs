/*
 * Holds one pager entry: its label, page number, current or ellipsis flags, and an optional
 * navigation command.
 */
using CommunityToolkit.Mvvm.Input;

namespace velneTo.ViewModel
{
    public class PageNumberViewModel
    {
        public string Label { get; set; } = string.Empty;
        public int PageNumber { get; set; }
        public bool IsCurrent { get; set; }
        public bool IsEllipsis { get; set; }
        public RelayCommand? NavigateCommand { get; set; }
    }
}
