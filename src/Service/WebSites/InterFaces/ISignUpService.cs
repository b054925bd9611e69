using BrabeTia.Models.SignUp;
using BrabeTia.Models.ViewModel;

namespace BrabeTia.Service.WebSites.InterFaces;

/// <summary>
/// Sign-up queries of the activity pages.
/// </summary>
public interface ISignUpService
{
    /// <summary>
    /// The sign-ups matching the keyword (contact, phone or e-mail) and the date range (day of
    /// sign-up), each with its Activity and ActivitySetting filled in.
    /// </summary>
    IQueryable<SignUp> GetSignUpQuery(ViewSearchBar searchBar);

    /// <summary>The given sign-ups as an xlsx file.</summary>
    ViewExportFile GetSignUpExport(List<int> signUpKeys);
}
