/*
 * Waits up to two minutes for a project client's initial restore while the base class reports
 * progress.
 */
using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.RalneRen.AppInit
{
    public class WaitForProjectClientLoadWithProgress : WaitActionWithProgress
    {
        const int ProjectAppLaunchTimeout_Mins = 2;

        private readonly IProjectClient _client;

        public WaitForProjectClientLoadWithProgress(IProjectClient client, int initialProgress, int maxProgress) : base(initialProgress, maxProgress)
        {
            _client = client;
        }

        protected override void BlockingWaitAction()
        {
            // A timeout is only logged. The method returns normally, so start-up continues and the
            // progress timer is stopped.
            if (!_client.WaitForInitialClientRestore(TimeSpan.FromMinutes(ProjectAppLaunchTimeout_Mins)))
            {
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Timed out waiting for the showfile client to finish the initial restore.");
            }
        }
    }
}
