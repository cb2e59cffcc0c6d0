/*
 * Account a script runs under: System, the default zero value, or User.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Scripting;

public enum RunAsOption
{
    System,
    User
}
