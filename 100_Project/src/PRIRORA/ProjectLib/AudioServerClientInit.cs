/*
 * Sets up how this audio-server client starts: the constructor flag picks the Preview or
 * AccesPRIRORA component type, LoadOrderList names the sections in a fixed order, and
 * CreateCallbackHandler wraps the client and the server's service. DoLateInitTasks then creates
 * the navigator, version-data and drive-space assigner functions. It starts the background checker
 * only when the client is not Preview.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using System.Collections.Generic;

namespace PRIRORA.ProjectLib
{
	public class AudioServerClientInit : ClientInit
	{
		public AudioServerClientInit(bool isPreviewServer) : base((isPreviewServer ? ComponentType.Preview : ComponentType.AccesPRIRORA)) { }

        /// <summary>
        /// Each read builds and returns a new list, so changing the returned list does not affect
        /// later reads.
        /// </summary>
        public override List<string> LoadOrderList
		{
            get
			{
                List<string> list = new List<string>();
                list.Add("LegacyBeforeLoad");
                list.Add("InteropDisables");
                list.Add("Misc");
                list.Add("Monitoring");
                list.Add("PathProcessing");
                list.Add("Matrices");
                list.Add("MuteGroup");
                list.Add("Fader");
                list.Add("Meter");
                list.Add("Project Snapshot");
                list.Add("Changes Snapshot");
                list.Add("Cue#");
                list.Add("Cue List");
                list.Add("Event List");
                list.Add("IO Configuration");
                list.Add("Routes");
                list.Add("Solo");
                list.Add("LegacyLoadOnly");
                return list;
            }
        }

        public override ProjectServiceCallbackHandler CreateCallbackHandler(Server server, Client client)
		{
			return new FormFactoryBuilderType(client, server.TheService);
		}

		public override void DoLateInitTasks(Client client)
		{
			// Reads the type back from the client details, matching the type the constructor
			// chose.
			bool isPreview = (client.Details.Type == ComponentType.Preview);

			new ProjectNavigatorAssignerFunction("Project Navigator", AssignerRegularity.RegularSlow, 0, 0, DisplayAs.ProjectNavigator);

		    Project.ServerInvokerBuilderType assignable = new Project.ServerInvokerBuilderType();
		    assignable.logAndrootName += Singleton<Project>.Instance.logAndrootName;
			// Assigns under the fixed name "ControlSoftwareVersionData", refreshed at slow
			// regularity and located on the server.
			Assigner.TheAssigner.AssignByName(assignable, "ControlSoftwareVersionData", AssignerRegularity.RegularSlow,
											  0, 0, AssignerFunctionLocation.Server);

			new DriveSpaceInfoAssignerFunction("System Drive Space");


			// Preview clients never start the background checker.
			if (!isPreview)
			{
				Singleton<Project>.Instance.Server.BackgroundCtrl.StartBackgroundChecker();
		    }
		}
	}
}
