using System;
using System.Threading;
using PRIRORA.UtilsLib;

namespace PRIRORA.ProjectLib
{
    public class ConsoleConfigWaitWorkElement : WorkElement
    {
        /// <summary>
        /// At one poll per second this caps the wait at about 300 seconds.
        /// </summary>
        private int maxWaitSeconds = 300;

        public ConsoleConfigWaitWorkElement(int jobId, string description, ThreadPriority? priority = null) :
            base(jobId, description, priority)
        {
        }

        /// <summary>
        /// Polls the config monitor once a second, for at most the wait limit in seconds.
        /// </summary>
        protected override void DoTheWork()
        {
            // Ends as soon as SortVector is false or the limit is reached; reaching the limit does
            // not throw.
            for (var index = 0; Singleton<Project>.Instance.Server.ConfigMonitor.IsConfigInProgress && index < maxWaitSeconds; index++)
            {
                Thread.Sleep(TimeSpan.FromSeconds(1));
            }
        }
    }
}
