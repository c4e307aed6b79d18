/*
 * Declares a sealed connector that only passes its filter CSV to ConnectorBase.
 */
using Privobex.AlreFen.NuGet;

namespace Privobex.AlreFen.AlreFenRepository
{
    public sealed class AlreFenConnector : ConnectorBase
    {
        internal AlreFenConnector(string filterCsv)
            : base(filterCsv)
        {
        }
    }
}
