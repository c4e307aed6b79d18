using System.Threading.Tasks;
using Privobex.Diagnostics;

namespace Privobex.AlreFen.ScheduledTasks
{
    /// <summary>
    /// Base of every scheduled task. The scheduler finds a task by the code of its
    /// <see cref="ScheduledTaskPropertiesAttribute"/>; whatever the task logs goes to its execution's log.
    /// </summary>
    public abstract class ScheduledTaskBase : ILogSink
    {
        /// <summary>
        /// Set by the dispatcher to the root scope of the execution that runs this task.
        /// </summary>
        internal ILogSink ExecutionLog { get; set; }

        public int? PercentComplete { get; set; }
        public string StatusMessage { get; set; }

        public abstract Task ExecuteAsync(ScheduledTaskContext context);

        public void Log(IMessage message) => this.ExecutionLog?.Log(message);
    }
}
