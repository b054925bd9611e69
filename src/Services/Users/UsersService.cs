/*
 * Holds an empty user service class registered in AdminModule.
 */
namespace BrabeTia.Admin.Services.Users
{
    public class UsersService
    {
        public UsersService()
        {
        }
    }
}
