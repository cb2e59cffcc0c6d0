namespace Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;

/// <summary>Wire values read from the backend by name; no member is named in the code.</summary>
public enum ScanFrequency
{
}
