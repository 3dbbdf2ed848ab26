using System;
using Common.Contracts;
using Application.Core;

namespace Common.Dispachers
{
    [Autofac]
    public class TaskDispacher : ITaskDispacher
    {
        public bool Dispach(dynamic context)
        {
            if (context.Payload.TaskName == null)
            {
                return false;
            }
            // A name that does not resolve returns false; outside this assembly and the core
            // library it must be assembly-qualified.
            var taskType = Type.GetType((string)context.Payload.TaskName);
            if (taskType == null)
            {
                return false;
            }
            var method = taskType.GetMethod("Run");
            var task = Activator.CreateInstance(taskType);
            // The return value of Run is discarded, so true only means the task was invoked.
            method.Invoke(task, new object[] { context });
            return true;
        }
    }
}
