/*
 * Declares a contract for a cancellable, asynchronous metrics send.
 */
namespace Brinefen.Agent.Services.LogDumper.Interfaces;

public interface IMetricsService
{
    Task SendMetrics(CancellationToken cancellationToken);
}
