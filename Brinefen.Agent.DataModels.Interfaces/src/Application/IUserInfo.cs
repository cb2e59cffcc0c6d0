/*
 * A user as a login name plus a numeric id.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Application;

public interface IUserInfo
{
    string UserName { get; set; }
    int Id { get; set; }
}
