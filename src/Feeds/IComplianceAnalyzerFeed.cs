/*
 * A feed that streams compliance analyzer information asynchronously, with an optional
 * cancellation token.
 */
using System.Collections.Generic;
using System.Threading;

namespace Privobex.AlreFen.Feeds;

public interface IComplianceAnalyzerFeed
{
    IAsyncEnumerable<ComplianceAnalyzerInfo> GetComplianceAnalyzerInfos(CancellationToken cancellationToken = default);
}
