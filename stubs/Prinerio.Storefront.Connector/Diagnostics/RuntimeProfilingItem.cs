/*
 * Stand-in for the storefront connector framework (see README.md): runs the calls of a pipeline
 * step.
 */
using System;

namespace Prinerio.Storefront.Connector.Diagnostics
{
    public interface IRuntimeProfilingItem
    {
        T Monitor<T>(Func<T> func);

        T MonitorStep<T>(Func<T> func, int steps = 1);

        void MonitorStep(Action action, int steps = 1);
    }

    public class RuntimeProfilingItem : IRuntimeProfilingItem
    {
        public T Monitor<T>(Func<T> func)
        {
            return func();
        }

        public T MonitorStep<T>(Func<T> func, int steps = 1)
        {
            return func();
        }

        public void MonitorStep(Action action, int steps = 1)
        {
            action();
        }
    }
}
