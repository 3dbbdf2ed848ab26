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
            var className = Type.GetType((string)context.Payload.TaskName);
            if (className == null)
            {
                return false;
            }
            var method = className.GetMethod("Run");
            var newObject = Activator.CreateInstance(className);
            method.Invoke(newObject, new object[] { context });
            return true;
        }
    }
}
