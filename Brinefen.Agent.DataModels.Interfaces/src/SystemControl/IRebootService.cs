namespace Brinefen.Agent.DataModels.Interfaces.SystemControl;

public interface IRebootService
{
    /// <summary>Schedules a reboot; true when it was scheduled.</summary>
    bool Reboot(int secondsToWait = 60);
}
