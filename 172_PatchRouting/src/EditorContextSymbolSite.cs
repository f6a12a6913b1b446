/*
 * Connects a file-browser display to a browser object. Display input is handed to the browser, and
 * the browser sends its output and errors back through this handler. A listener on showfile
 * command details reopens the browser path whenever a Load command is reported. Directory entries
 * are labelled with their item name and files with their metadata display name.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.Platform.FileSystem;
using MsgAssignerArgs = PRIRORA.NetworkTypes.MsgAssignerArgs;

namespace PatchRouting
{
    internal class EditorContextSymbolSite : AssignerFunction, IFileBrowserDisplayHandler
    {
        private readonly OutlineTypeSymbolSite browser;

        public EditorContextSymbolSite(string name, AssignerRegularity regularity, int index, int subIndex, ValueEventArgs initialValue = null, InputValidity inputValidity = InputValidity.InputValid, OutputValidity outputValidity = OutputValidity.OutputValid, DisplayUnits displayUnits = DisplayUnits.DisplayUnitsUnknown, LedColourType ledColour = LedColourType.NotSet, bool logChanges = true)
            : base(name, regularity, index, subIndex, DisplayAs.FileBrowser, initialValue, inputValidity, outputValidity, displayUnits, ledColour, logChanges)
        {
            // The browser is built before UpdateBrowser runs and before the listener is
            // registered, so neither the first refresh nor a command event can reach a null field.
            browser = new OutlineTypeSymbolSite(this, new PageInfoSymbolSite(), true);
            browser.UpdateBrowser();
            RegisterCommandListener();
        }

        protected override void Input(ValueEventArgs e)
        {
            browser.InputFromDisplay(e);
        }

        public void SendBrowseData(ValueEventArgs guiData)
        {
            SendToDisplays(guiData);
        }

        public void ReportError(string errorStr)
        {
            AllSendMessage(new ErrorMsgEventArgs(errorStr, MsgAssignerArgs.StatusMessageDuration.Long));
        }

        private void RegisterCommandListener()
        {
            // Binding the listener by name to the local ShowfileCommandDetails function makes that
            // function's display changes arrive in OnCommandDetailsChanged.
            AutoEventAssignerControl listener = new AutoEventAssignerControl("PatchRoutingShowfileCommandStatusListener", AssignerRegularity.Listener, 0, 0);
            listener.DisplayChanged += new EventHandler<ValueEventArgs>(OnCommandDetailsChanged);
            Assigner.TheAssigner.AssignByName(listener, "ShowfileCommandDetails", AssignerRegularity.Showfile, 0, 0, AssignerFunctionLocation.Local);
        }

        private void OnCommandDetailsChanged(object sender, EventArgs e)
        {
            // Events that are not command details, and commands other than Load, are ignored.
            CommandDetailsValueEventArgs details = e as CommandDetailsValueEventArgs;
            if (details != null && details.CmdType == CommandType.Load)
            {
                browser.OpenPath();
            }
        }

        public class PageInfoSymbolSite : DisplayNameCreator
        {
            public PageInfoSymbolSite()
            {
            }

            public override void MakeDisplayName(DirItem di)
            {
                // The split index is -1 when the item name has no dot.
                SetNameAndExtension(di, di.ItemName.LastIndexOf('.'));
                di.UIName = di.IsDirectoryType ? di.ItemName : di.ItemMetaData.DisplayName;
            }
        }
    }
}
