using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

namespace Project
{
    public abstract class StubInvoker
    {
        /// <summary>
        /// Initializes the collects based on the windowScope's details
        /// </summary>
        /// <param name="value">calling client details</param>
        protected StubInvoker(ComponentType value)
        {
            ClientComponentType = value;
        }

        #region Properties

        /// <summary> Client component type</summary>
        public ComponentType ClientComponentType { get; private set; }

        /// <summary> Different menu prefixes/names that exist in this system</summary>
        public abstract List<string> RebuildNode { get; }

        #endregion

        #region Abstract Interface

        /// <summary>
        /// Used to populate the menu information
        /// </summary>
        /// <param name="windowScope"></param>
        public abstract void DetachMenu(WindowScope windowScope);

        /// <summary>
        /// Used to work with the selectable menu parts
        /// </summary>
        /// <param name="windowScope"></param>
        public abstract void SearchServer(WindowScope windowScope);

        #endregion
    }

    public class SolutionEditor : StubInvoker
    {
        /// <summary>
        /// Used to populare solutionMenu infromation
        /// </summary>
        /// <param name="value">true if this instance of the XMC acting as an FEM</param>
        public SolutionEditor(bool value) : base(
            value ? ComponentType.NetworkControllerPanel : ComponentType.NetworkController)
        {}

        /// <summary>
        /// Different menu prefixes/names that exist in this system
        /// </summary>
        public override List<string> RebuildNode
        {
            get
            {
                const string legacyBeforeLoad = "LegacyBeforeLoad";
                const string legacyLoadOnly = "LegacyLoadOnly";

                var names = new List<string>
                {
                    legacyBeforeLoad,
                    "InteropDisables",
                    "Misc",
                    "PathProcessing",
                    "Matrices",
                    "MuteGroup",
                    "Fader",
                    "Meter",
                    "Project Snapshot",
                    "Changes Snapshot",
                    "Cue#",
                    "Cue List",
                    "IO Configuration",
                    "Routes",
                    "Solo",
                    legacyLoadOnly
                };
                return names;
            }
        }


        public override void DetachMenu(WindowScope childHandler)
        {
            // Create linked server and client command lists
            var clientCollection = new CommandList("AudioServerProjClient", true);
            var serverCollection = new CommandList("AudioServerProjServer", true)
            {
                Destination = clientCollection
            };
            clientCollection.Destination = serverCollection;

            // Create the query's Functor class instance and give it the client's directory
            new FileQueue(childHandler, clientCollection);

            string serverName = "AudioServer0";
            // Create the proxy client details needed in the queued call
            var tProxyClient = new ProxyClientDetails(
                childHandler.Details,
                ClientDataBehaviour.DataOriginator,
                serverName, serverName);

            // Create the queued call using a client entry and the servers directory
            var md = new ImageQueue(tProxyClient, serverCollection, -1, -1);

            // and hand it to the server
            Singleton<ClientResolver>.Instance.Server.DisableNode.Exit(md);
        }


        public override void SearchServer(WindowScope childHandler)
        {
            bool remoteClient = childHandler.Details.Type == ComponentType.NetworkControllerPanel;

            // This causes an AddAssigner to be generated, this registers it with the Server and top-level Assigner.
            var projNavFunction = new OutlineHelper(
                "Project Navigator", AssignerRegularity.BackgroundFunction, 0, 0);

            projNavFunction.BatchBuildPackage();

            // Add a update event handler that will give us CC version info
            var appDetails = new ClientResolver.ReferenceContext();
            appDetails.userDataAvailable +=
                Singleton<ClientResolver>.Instance.SortResource;


            Assigner.TheAssigner.AssignByName(
                appDetails,
                "ControlSoftwareVersionData",
                AssignerRegularity.BackgroundFunction,
                0,
                0,
                AssignerFunctionLocation.DspFunction);

            // Simple function to indicate free disk space on the system drive
            new RegistryTable("System Drive Space");

            if (!remoteClient)
            {
                Singleton<ClientResolver>.Instance.Server.BackgroundCtrl.ToggleConnection();
            }
        }
    }
}
