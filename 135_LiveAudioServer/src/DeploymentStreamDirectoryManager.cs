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
	/// Deals with initialising the client of a project
	/// </summary>
	class DeploymentStreamDirectoryManager : ClientInit
	{
		/// <summary>
		/// Creates an instance of <see cref="DeploymentStreamDirectoryManager"/>
		/// </summary>
		/// <param name="componentType"></param>
		public DeploymentStreamDirectoryManager(ComponentType componentType)
			: base(componentType, ClientLocation.RELEASE)
		{
		}

		/// <summary>
		/// Override to Change the order in which the ReadObjects are loaded.
		/// </summary>
		public override List<string> LoadOrderList
		{
			get
			{
				// Read objects load in this order, so anything that depends on another entry must
				// come after it in the list.
				return new[]
				       {
					       "LegacyBeforeLoad",
					       "InteropDisables",
					       "Misc",
					       "DawControl",
					       "PathProcessing",
					       "Matrices",
					       "MuteGroup",
					       "Fader",
					       "Meter",
					       "Project Snapshot",
					       "Changes Snapshot",
					       "Cue#",
					       "Cue List",
					       "Event List",
					       "IO Configuration",
					       "Routes",
					       "Solo",
					       "PanningSetup",
					       "OSC Devices Settings",
					       "LegacyLoadOnly"
				       }.ToList();
			}
		}

		/// <summary>
		/// Method that will be called after all the read objects have finished initializing.
		/// </summary>
		///  <param name="client"></param>
		public override void DoLateInitTasks(Client client)
		{
			// Assigner functions are created before the mode handler and the background checker
			// start, so both find them in place.
			Singleton<Project>.Instance.CreateAudioServerAssignerFunctionsAndControls();
			client.CommandModeChanged += OnCommandModeChanged;
			Singleton<Project>.Instance.Server.BackgroundCtrl.StartBackgroundChecker();
		}

		/// <summary>
		/// Disables or re-enables the input timeout of the assigner as the command mode changes.
		/// </summary>
		private static void OnCommandModeChanged(object sender, CommandModeChangedEventArgs e)
		{
			// Going offline always disables the input timeout, whatever the previous mode was.
			if (e.NewMode == CommandMode.OFFLINE)
			{
				((ConnectedAssigner)Assigner.TheAssigner).DisableInputTimout();
				return;
			}

			// Only the move from OFFLINE to NORMAL re-enables the timeout; any other change leaves
			// it as it is.
			if (e.OldMode == CommandMode.OFFLINE && e.NewMode == CommandMode.NORMAL)
			{
				((ConnectedAssigner)Assigner.TheAssigner).EnableInputTimoutAfterDelay();
			}
		}
	}
}
