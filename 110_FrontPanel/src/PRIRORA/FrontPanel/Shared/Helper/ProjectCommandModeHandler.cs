using PRIRORA.AssignerLib;
using PRIRORA.AssignerNetworked;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.Shared.Helper
{
    /// <summary>
    /// Handler for updating InputTimeouts when the command mode changes to and from command mode.
    /// </summary>
    public static class ProjectCommandModeHandler
    {
        #region Methods
        /// <summary>
        /// Method disables InputTimeouts when entering CommandMode, and re-enables them again (after a delay) when exiting CommandMode.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        public static void OnCommandModeChanged(object sender, CommandModeChangedEventArgs e)
        {
            // Only a return from loading or clearing to idle re-enables the timeouts. Other
            // transitions out of it leave them disabled.
            if (e.NewMode == CommandMode.BusyLoadingOrClearing)
            {
                ((ConnectedAssigner)Assigner.TheAssigner).DisableInputTimout();
            }
            else if (e.OldMode == CommandMode.BusyLoadingOrClearing && e.NewMode == CommandMode.Idle)
            {
                ((ConnectedAssigner)Assigner.TheAssigner).EnableInputTimoutAfterDelay();
            }
        }
        #endregion
    }
}
