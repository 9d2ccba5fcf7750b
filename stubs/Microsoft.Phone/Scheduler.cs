// Stand-in for the phone's Microsoft.Phone.Scheduler: the host part that runs an agent, and a record of LaunchForTest.
using System;
using System.Threading;

namespace Microsoft.Phone.Scheduler
{
    public class ScheduledTask
    {
        public string Name { get; set; }
    }

    public abstract class ScheduledTaskAgent
    {
        private readonly ManualResetEventSlim completed = new ManualResetEventSlim();

        protected abstract void OnInvoke(ScheduledTask task);

        protected void NotifyComplete()
        {
            completed.Set();
        }

        // The phone's part: invokes the agent for a task; true when it calls NotifyComplete within the timeout.
        public bool Run(ScheduledTask task, TimeSpan timeout)
        {
            OnInvoke(task);
            return completed.Wait(timeout);
        }
    }

    public static class ScheduledActionService
    {
        public static string LaunchName { get; private set; }
        public static DateTime LaunchTime { get; private set; }

        public static void LaunchForTest(string name, TimeSpan delay)
        {
            // Only recorded; the phone would run the named task after the delay.
            LaunchName = name;
            LaunchTime = DateTime.Now + delay;
        }
    }
}
