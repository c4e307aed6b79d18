/*
 * Marks a task class with the ScheduledTaskType_Code it runs for and a description; with Inherited
 * set to false, subclasses do not pick up the mark.
 */
using System;

namespace Privobex.AlreFen.ScheduledTasks
{
    /// <summary>
    /// Names the ScheduledTaskType_Code a task class runs for.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class ScheduledTaskPropertiesAttribute : Attribute
    {
        public ScheduledTaskPropertiesAttribute(string code, string description)
        {
            this.Code = code;
            this.Description = description;
        }

        public string Code { get; }
        public string Description { get; }
    }
}
