namespace Brinefen.Agent.Configuration.Interfaces;

/// <summary>
/// Config service whose in-memory changes can be written back to the file.
/// </summary>
public interface IEditableConfigService : IConfigService
{
    /// <summary>
    /// Save changes of config to the file.
    /// </summary>
    void Save();
}
