namespace BrabeTia.Models.ViewModel;

/// <summary>
/// The search bar's state that list pages keep.
/// </summary>
public class ViewSearchBar
{
}
