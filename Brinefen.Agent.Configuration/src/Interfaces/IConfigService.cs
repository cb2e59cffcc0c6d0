namespace Brinefen.Agent.Configuration.Interfaces;

/// <summary>
/// Config source loaded from a file, which tells listeners when the file's contents change.
/// </summary>
public interface IConfigService
{
    /// <summary>
    /// Calls the Initialize method that should read config from file.
    /// </summary>
    void Initialize();

    /// <summary>
    /// Invoked when config has been updated from file.
    /// </summary>
    event EventHandler Updated;
}
