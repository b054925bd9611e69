namespace BrabeTia.Models.ViewModel;

/// <summary>
/// The search bar's state that list pages keep.
/// </summary>
public class ViewSearchBar
{
    public string KeyWord { get; set; }
    public DateTime? sDate { get; set; }
    public DateTime? eDate { get; set; }
}
