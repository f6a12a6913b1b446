/*
 * Customises server client initialisation with a fixed load order for project items and with late
 * setup tasks. The late tasks create the audio server assigner functions and controls, listen for
 * command mode changes, and start the project server's background checker. Entering keyboard mode
 * disables the assigner's input timeout. Going from keyboard back to normal mode re-enables it
 * after a delay.
 */
using System.Collections.Generic;
using System.Linq;

using PRIRORA.AssignerLib;
using PRIRORA.AssignerNetworked;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    /// <summary>
    /// Overrides default client initialisation. Specifically the load order of project items
    /// and the late initialisation tasks of the server.
    /// </summary>
    internal class ServerProjLoadOrderManager : ClientInit
    {
        /// <summary>
        /// The base gets a default ClientLocation.
        /// </summary>
        public ServerProjLoadOrderManager(ComponentType componentType) : base(componentType, default(ClientLocation))
        {
            
        }

        /// <summary>
        /// Each get builds a new list in this fixed order, so a caller that changes the result does
        /// not affect later callers.
        /// </summary>
        public override List<string> LoadOrderList { get { return new string[] { "LegacyBeforeLoad", "InteropDisables",
                                                                                             "Misc", "DawControl", "PathProcessing",
                                                                                             "Matrices", "MuteGroup", "Fader", "Meter",
                                                                                             "Project Snapshot", "Changes Snapshot",
                                                                                             "Cue#", "Cue List", "Event List",
                                                                                             "IO Configuration", "Routes", "Solo", "PanningSetup", "OSC Devices Settings",
                                                                                             "LegacyLoadOnly" }.ToList(); }}

        public override void DoLateInitTasks(Client client)
        {
            // The assigner functions and controls are created before the command mode handler is
            // attached and the background checker starts.
            Singleton<Project>.Instance.CreateAudioServerAssignerFunctionsAndControls();

            client.CommandModeChanged += OnCommandModeChanged;
            Singleton<Project>.Instance.Server.BackgroundCtrl.StartBackgroundChecker();
        }

        private static void OnCommandModeChanged(object sender, CommandModeChangedEventArgs e)
        {
            // Only these two transitions act. For example, a change from keyboard mode to any mode
            // other than Normal leaves the timeout disabled. Both branches require the global
            // assigner to be a ConnectedAssigner.
            if (e.NewMode == CommandMode.Keyboard)
            {
                ((ConnectedAssigner)Assigner.TheAssigner).DisableInputTimout();
            }
            else
            {
                if (e.OldMode == CommandMode.Keyboard && e.NewMode == CommandMode.Normal)
                {
                    ((ConnectedAssigner)Assigner.TheAssigner).EnableInputTimoutAfterDelay();
                }
            }
        }
    }
}
