/*
 * Declares no members, so serialization reads or writes no fields for it.
 */
using System.Runtime.Serialization;
using Brinefen.Agent.DataModels.Interfaces.Configuration.DeviceOptions;

namespace Brinefen.Agent.Configuration.Models;

[DataContract]
public class WindowsDefenderPolicy : IWindowsDefenderPolicy
{
}
