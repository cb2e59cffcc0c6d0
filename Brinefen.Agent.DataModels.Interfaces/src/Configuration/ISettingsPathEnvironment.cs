/*
 * Exposes only the settings location; IEnvironment extends it with the other paths.
 */
namespace Brinefen.Agent.DataModels.Interfaces.Configuration;

public interface ISettingsPathEnvironment
{
    string SettingsPath { get; }
}
