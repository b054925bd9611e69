using BrabeTia.Service.WebSites.InterFaces;

namespace BrabeTia.Service.WebSites;

/// <summary>
/// Sign-up queries of the activity pages.
/// </summary>
public class SignUpService : ISignUpService
{
}
