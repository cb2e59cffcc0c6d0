/*
 * Holds a user's name and numeric id, set by the constructor and still writable afterwards through
 * public setters.
 */
using Brinefen.Agent.DataModels.Interfaces.Application;

namespace Brinefen.Agent.DataModels.Contracts.Application
{
    public class UserInfo: IUserInfo
    {
        public UserInfo(string userName, int id)
        {
            UserName = userName;
            Id = id;
        }

        public string UserName { get; set; }
        public int Id { get; set; }
    }
}
