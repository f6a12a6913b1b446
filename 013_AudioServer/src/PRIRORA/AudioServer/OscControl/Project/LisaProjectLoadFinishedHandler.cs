using PRIRORA.NetworkTypes;
using PRIRORA.OscControl.Assigner.LISA;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.OscControl.Project
{
    /// <summary>
    /// Handles signals that a project load operation has finished.
    /// </summary>
    public class LisaProjectLoadFinishedHandler : Singleton<LisaProjectLoadFinishedHandler>
    {
        /// <summary>
        /// Constructor simply starts this object listening to Project.Instance.Server.Feedback.CommandExecutionStatechanged.
        /// </summary>
        public LisaProjectLoadFinishedHandler()
        {
            // Subscribes for the lifetime of the singleton; there is no matching unsubscribe.
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Feedback.CommandExecutionStatechanged += RaiseProjectLoaded;
        }

        /// <summary>
        /// Signal instances of this type that a project has been loaded.
        /// </summary>
        /// <param name="sender">The object sender.</param>
        /// <param name="e">The data event args.</param>
        private void RaiseProjectLoaded(object sender, ServerCommandDataEventArgs e)
        {
            var data = e.Data;
            // Load and close both count as a session change.
            if (data.CmdType == CommandType.UserLoad || data.CmdType == CommandType.Clear)
            {
                // Only the Finished state notifies, so a load or close triggers one notification
                // rather than one per intermediate state.
                if (data.State == CommandState.CommandFinished)
                {
                    Singleton<LisaInstanceManager>.Instance.NotifyLisaOfSessionChange();
                }
            }
        }
    }
}
