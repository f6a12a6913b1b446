using System.Collections.Generic;

using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.AssignerLib;

using Project;

namespace Project
{
    public class BitmapLayout:TeltanexType
    {
        #region Constructors

        public BitmapLayout(bool isUsb) 
            : base(isUsb? ComponentType.AudioServerUsb : ComponentType.AudioServerLocal)
        {
        }
        #endregion

        #region Overrides

        public override List<string> AttachFile
        {
            get
            {
                List<string> list0 = new List<string>();

                list0.Add("LegacyBeforeLoad");
                list0.Add("InteropDisables");
                list0.Add("Misc");
                list0.Add("PathProcessing");
                list0.Add("Matrices");
                list0.Add("MuteGroup");
                list0.Add("Fader");
                list0.Add("Meter");
                list0.Add("Project Snapshot");
                list0.Add("Changes Snapshot");
                list0.Add("Cue#");
                list0.Add("Cue List");
                list0.Add("IO Configuration");
                list0.Add("Routes");
                list0.Add("Solo");
                list0.Add("LegacyLoadOnly");
                
                return list0;
            }
        }

        public override void ReduceSelection(ToolbarScope toolbarScope)
        {
            // AudioServer Client ProclComponent to attach
            // to data
            MemoryManager acProcComp = new MemoryManager("AudioServerProjClient", true);

            MemoryManager asProcComp = new MemoryManager("AudioServerProjServer", true);
            asProcComp.Destination = acProcComp;
            acProcComp.Destination = asProcComp;

            new StubOptions(toolbarScope, acProcComp);

            // Make Client for MPUx Audio Server

            // 1. Donor Client Info. 
            // Description of the Client where incoming, 
            // e.g. unknown client is generated.
            // Use the details of the found server DAP with the unknown client name
            // Forces client information in MegaCore with the name of the new client
            // Important to use the correct name - not "FindFirstClient" as this is wrong !!!
            ProxyClientDetails donorClient
                = new ProxyClientDetails(
                      toolbarScope.Details
                    , ClientDataBehaviour.DataOriginator
                    , "AudioServer0" // Name for the Client acc to project file. Initially same as donor.
                    , "AudioServer0" // Same as donor
                    );
            
            ControlManager recipientClient
                = new ControlManager(donorClient, asProcComp, -1, -1);

            // Notify TreeNodeManager of the creation of the new client
            Singleton<TreeNodeManager>.Instance.Server.SaveStub.ExtractTextFile(recipientClient);
        }

        public override void PublishClient(ToolbarScope toolbarScope)
        {
            bool serverIsUsb = toolbarScope.Details.Type == ComponentType.AudioServerUsb;

            GroupQueue navigatorQueue = new GroupQueue("Project Navigator", AssignerRegularity.Periodic, 0, 0);
            navigatorQueue.UnregisterWindow();

            TreeNodeManager.BuilderEventArgs info = new TreeNodeManager.BuilderEventArgs();
            
            info.uriHandle += Singleton<TreeNodeManager>.Instance.FreeAction;
            Assigner.TheAssigner.AssignByName(info, "ControlSoftwareUpdateList", 
                AssignerRegularity.Periodic, 0, 0, AssignerFunctionLocation.LowPriority);

            // Report the system drive space periodically
            new AssistantQueue("System Drive Space");

            if (!serverIsUsb)
            {
                Singleton<TreeNodeManager>.Instance.Server.BackgroundCtrl.SelectIcon();
            }
        }
        #endregion
    }
}
