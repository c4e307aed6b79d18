/*
 * Base for manual jobs: subclasses implement ExecuteAsync, and GetProgress returns null unless
 * overridden.
 */
using System.Threading.Tasks;

namespace Privobex.AlreFen.Executions
{
    public abstract class ManualExecution
    {
        public abstract Task ExecuteAsync(IManualExecutionContext context);
        public virtual ActiveExecutionStatus GetProgress() => null;
    }
}
