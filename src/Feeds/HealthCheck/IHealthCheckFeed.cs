/*
 * A feed that can report its health asynchronously, with an optional cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Privobex.AlreFen.Feeds.HealthCheck;

public interface IHealthCheckFeed
{
    Task<FeedHealthInfo> CheckHealthAsync(CancellationToken cancellationToken = default);
}
