/*
 * Presents patch files through a file-browser control on the assigner surface. The constructor
 * creates the browser with this object as its display handler and a naming rule, refreshes it,
 * then subscribes to show-file command notices. Display input goes to the browser, and the browser
 * calls back through SendBrowseData and ReportError. A display command rebuilds the browser
 * window.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MsgAssignerArgs;
using PRIRORA.TalbeVik.Platform.FileSystem;

namespace PatchRouting
{
    internal class ProjectLayoutOutlineAttribute : AssignerFunction, IFileBrowserDisplayHandler
    {
        private readonly ViewStackOutlineAttribute browser;

        public ProjectLayoutOutlineAttribute(String name, AssignerRegularity dataType, int id, int hop, ValueEventArgs value = null, InputValidity inputValidity = InputValidity.Neutral,
            OutputValidity outputValidity = OutputValidity.Neutral,
            DisplayUnits displayType = DisplayUnits.Static, LedColourType ledStore = LedColourType.Black,
            bool allowDiskPathFilter = true)
            : base(name, dataType, id, hop, DisplayAs.FileBrowserCtrl, value, inputValidity, outputValidity, displayType, ledStore, allowDiskPathFilter)
        {
            // The browser must exist before TestSymbol subscribes, because RebuildAssistant calls
            // into it.
            browser = new ViewStackOutlineAttribute(this, new QueueTypeOutlineAttribute(), true);
            browser.UpdateBrowser();
            TestSymbol();
        }

        protected override void Input(ValueEventArgs v)
        {
            browser.InputFromDisplay(v);
        }

        public void SendBrowseData(ValueEventArgs guiData)
        {
            SendToDisplays(guiData);
        }

        public void ReportError(string errorStr)
        {
            AllSendMessage(new ErrorMsgEventArgs(errorStr, StatusMessageDuration.Long));
        }

        private void TestSymbol()
        {
            var assigner = new AutoEventAssignerControl("PatchRoutingShowfileCommandStatusListener", AssignerRegularity.UnsafeUI, 0, 0);
            assigner.DisplayChanged += RebuildAssistant;
            // Binds the local listener by name to "ShowfileCommandDetails", so its DisplayChanged
            // fires for each command notice.
            PRIRORA.AssignerLib.Assigner.TheAssigner.AssignByName(assigner, "ShowfileCommandDetails", AssignerRegularity.Event, 0, 0, AssignerFunctionLocation.Local);
        }

        private void RebuildAssistant(object sender, EventArgs e)
        {
            // Other command types and other event argument types are ignored.
            if (e is CommandDetailsValueEventArgs args && args.CmdType == CommandType.CM_DISPLAY)
            {
                browser.RebuildWindow();
            }
        }
        
        public class QueueTypeOutlineAttribute : DisplayNameCreator
        {
            public override void MakeDisplayName(DirItem di)
            {
                // LastIndexOf gives -1 when the name has no dot.
                SetNameAndExtension(di, di.ItemName.LastIndexOf('.'));
                // Directories show their raw item name, files the display name from their
                // metadata.
                di.UIName = di.IsDirectoryType ? di.ItemName : di.ItemMetaData.DisplayName;
            }
        }
    }
}
