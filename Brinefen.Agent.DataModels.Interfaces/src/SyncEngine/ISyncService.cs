using CSharpFunctionalExtensions;

namespace Brinefen.Agent.DataModels.Interfaces.SyncEngine;

/// <summary>The periodic work run by the sync engine; each larger sync includes the smaller ones.</summary>
public interface ISyncService
{
    Task LargeSync(CancellationToken cancellationToken);
    Task MediumSync(CancellationToken cancellationToken);
    Task SmallSync(CancellationToken cancellationToken);
    Task TinySync(CancellationToken cancellationToken);

    /// <summary>The last recorded sync start; a failure until one is set.</summary>
    Result<DateTime> GetLastSyncTime();
    void SetLastSyncTime(DateTime time);
}
