/*
 * Asynchronous software inventory covering antivirus products, installed applications, updates and
 * install dates, each returned as its contract type.
 */
using Brinefen.Agent.DataModels.Interfaces.SystemInformation.Contracts;

namespace Brinefen.Agent.DataModels.Interfaces.SystemInformation;

public interface ISoftwareInformationCollector
{
    Task<IAntivirusInfo[]> GetAntivirusInfoAsync();
    Task<IInstalledApplicationInfo[]> GetInstalledApplicationsAsync();
    Task<IUpdatesInformation> GetUpdatesInfoAsync();
    Task<IInstallDatesInfo> GetInstallDatesAsync();
}
