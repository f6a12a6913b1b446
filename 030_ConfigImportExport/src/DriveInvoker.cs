using PRIRORA.ModalDialogLib;
using PRIRORA.AssignerLib;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.NetworkTypes;

using System;

namespace ConfigImportExport
{
    public class DriveInvoker : AssignerFunction, IFileBrowserDisplayHandler
    {
        readonly TreeNodeAttribute commandHandler;
        readonly FileResolverRegistryTree busyDialog
            = new FileResolverRegistryTree();

        public DriveInvoker(string name, AssignerRegularity regularity, int id, int subId, DisplayAs displayAs, ValueEventArgs initialValue = null,
            InputValidity inputValidity = InputValidity.eDefault, OutputValidity outputValidity = OutputValidity.eDefault, DisplayUnits displayUnits = DisplayUnits.eNone,
            LedColourType ledColour = LedColourType.eGreen, bool enabled = true)
            : base(name, regularity, id, subId, displayAs, initialValue, inputValidity, outputValidity, displayUnits, ledColour, enabled)
        {
            commandHandler = new TreeNodeAttribute(this, new AssemblyProvider(), true);
            // Done in the constructor so the dialog starts from a known state and an initial
            // listing is sent to the displays.
            commandHandler.DisconnectDialog();
            commandHandler.UpdateBrowser();
        }

        protected override void Input(ValueEventArgs e)
        {
            commandHandler.InputFromDisplay(e);
        }

        public void SendBrowseData(FileNavigatorAssignerArgs guiData)
        {
            SendToDisplays(guiData);
        }

        public void SetCommandInProgress(FileCommand cmd)
        {
            // Only load and save show the busy message; other commands leave it alone.
            if (cmd == FileCommand.eLoad || cmd == FileCommand.eSave)
            {
                busyDialog.DetachBookmark(string.Format("{0} operation in progress", cmd));
            }
        }

        public void ClearCommandInProgress()
        {
            busyDialog.JoinAspect();
        }

        public void ReportError(string errorStr)
        {
            // The 15 is passed with every error message sent from this class.
            AllSendMessage(new ErrorMsgEventArgs(errorStr, 15));
        }

        public class AssemblyProvider : DisplayNameCreator
        {
            public AssemblyProvider()
            {
            }

            public override void MakeDisplayName(DirItem di)
            {
                // Splits the name at the last dot; -1 is passed when the name has no dot.
                SetNameAndExtension(di, di.ItemName.LastIndexOf('.'));

                // Files show the name from their metadata, so CSV files use the name set by
                // NodeSerializer; directories keep their raw name.
                di.UIName = di.IsDirectoryType ? di.ItemName : di.ItemMetaData.DisplayName;
            }
        }
    }
}
