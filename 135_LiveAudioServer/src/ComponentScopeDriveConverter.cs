using PRIRORA.UtilsLib;
using PRIRORA.ProjectLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using System.Collections.Generic;
using PRIRORA.AssignerNetworked;
using System.Linq;

namespace LiveAudioServer
{
	/// <summary>
	/// Defines the load order of the scripts. Assigners that are load before or after
	/// the main project assigners are defined within.
	/// </summary>
	internal class ComponentScopeDriveConverter :
		ClientInit
	{
		public ComponentScopeDriveConverter(ComponentType componentType)
			: base(componentType, ClientLocation.Server)
		{
		}

		public override List<string> LoadOrderList
		{
			get
			{
				// Order matters: later entries depend on earlier ones, as the inline notes say.
				// LegacyLoadOnly stays last so those components start only after the snapshot file
				// has loaded.
				return new string[]
				{
                    "LegacyBeforeLoad", // For backwards compatibility
					"InteropDisables",  // Disable of function sets before the main function sets start to load.
					"Misc",
					"DawControl",       // Needs to be before PathProcessing
					"PathProcessing",
					"Matrices",         // Needs to be before Meter
					"MuteGroup",        // Needs to be before Fader and Meter
					"Fader",            // Needs to be before Meter
					"Meter",
                    "Project Snapshot",
					"Changes Snapshot",
					"Cue#",
					"Cue List",
					"Event List",       // needs to be after Cue List.
                    "IO Configuration",
                    "Routes",
					"Solo",
					"PanningSetup",
					"OSC Devices Settings",
					"Recorder Routing",
					"LegacyLoadOnly",   // Assignment components that must not start until after the load of the snaphot file.
                }.ToList();
			}
		}

		/// <summary>
		/// Starts the background tasks after the project has been loaded.
		/// </summary>
		public override void DoLateInitTasks(Client client)
		{
			// Functions and controls are created before the mode handler is attached, so a mode
			// change never reaches an assigner whose controls do not exist yet.
			Singleton<Project>.Instance.CreateAudioServerAssignerFunctionsAndControls();
			
            client.CommandModeChanged += OnCommandModeChanged;
			
            Singleton<Project>.Instance.Server.BackgroundCtrl.StartBackgroundChecker();
		}

		/// <summary>
		/// Idle disables the input timeout; only a step from Idle to Connected re-enables it after
		/// a delay. Other transitions leave the timeout unchanged.
		/// </summary>
		private static void OnCommandModeChanged(object o, CommandModeChangedEventArgs e)
		{
			if (e.NewMode == CommandMode.Idle)
			{
				((ConnectedAssigner)Assigner.TheAssigner).DisableInputTimout();
			}
			else if (e.OldMode == CommandMode.Idle && e.NewMode == CommandMode.Connected)
			{
				((ConnectedAssigner)Assigner.TheAssigner).EnableInputTimoutAfterDelay();
			}
		}
	}
}
