/*
 * Links an assigner control to the file browser command handler: display input is passed on to
 * ImportExportImpl, and the browse data it produces goes back out to the displays through
 * SendBrowseData. The constructor creates the handler with this object as its display handler. It
 * subscribes to the handler's progress event before calling DisconnectDialog and UpdateBrowser, so
 * progress raised during that first refresh is already caught. A blocking dialog covers copy and
 * move operations and is closed when the handler reports that no command is running. Errors are
 * broadcast as status messages.
 */
using PRIRORA.ModalDialogLib;
using PRIRORA.AssignerLib;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MsgAssignerArgs;

using System;

namespace ConfigImportExport
{
    public class ImportExportFileBrowserFunction : AssignerFunction, IFileBrowserDisplayHandler
    {
        readonly ImportExportImpl commandHandler;
        readonly BlockingDialogLauncher busyDialog
            = new BlockingDialogLauncher();

        public ImportExportFileBrowserFunction(string name, AssignerRegularity regularity, int id, int subId, DisplayAs displayAs, ValueEventArgs initialValue = null,
            InputValidity inputValidity = DefaultInputValidity, OutputValidity outputValidity = DefaultOutputValidity, DisplayUnits displayUnits = DisplayUnits.DisplayUnitsUnknown,
            LedColourType ledColour = LedColourType.Green, bool enabled = true)
            : base(name, regularity, id, subId, displayAs, initialValue, inputValidity, outputValidity, displayUnits, ledColour, enabled)
        {
            // The handler calls back into this object for display output, busy state and error
            // reports.
            commandHandler = new ImportExportImpl(this, new NameCreator(), true);
            commandHandler.CommandInProgressChanged += OnCommandInProgressChanged;
            commandHandler.DisconnectDialog();
            commandHandler.UpdateBrowser();
        }

        protected override void Input(ValueEventArgs e)
        {
            commandHandler.InputFromDisplay(e);
        }

        public void SendBrowseData(ValueEventArgs guiData)
        {
            SendToDisplays(guiData);
        }

        public void SetCommandInProgress(FileCommand cmd)
        {
            // Only the commands that carry files (copy and move) show the busy message; other
            // commands leave it alone.
            if (cmd == FileCommand.Copy || cmd == FileCommand.Move)
            {
                // TryOpenBlockingDialog is given the command name in the text, e.g. "Copy
                // operation in progress".
                busyDialog.TryOpenBlockingDialog(string.Format("{0} operation in progress", cmd));
            }
        }

        private void OnCommandInProgressChanged(object sender, CommandProgressEventArgs e)
        {
            // The browser reports each command as it starts and null once it has finished.
            if (e.Command.HasValue)
                SetCommandInProgress(e.Command.Value);
            else
                ClearCommandInProgress();
        }

        public void ClearCommandInProgress()
        {
            // Closes whatever blocking dialog is open, so it also runs safely after a command that
            // never opened one.
            busyDialog.CloseAnyBlockingDialog();
        }

        public void ReportError(string errorStr)
        {
            // The standard (15 s) duration is passed with every error message sent from this class.
            AllSendMessage(new ErrorMsgEventArgs(errorStr, StatusMessageDuration.Standard));
        }

        public class NameCreator : DisplayNameCreator
        {
            public NameCreator()
            {
            }

            public override void MakeDisplayName(DirItem di)
            {
                // LastIndexOf gives the final dot, so "a.b.csv" splits before "csv"; a name
                // without a dot passes -1.
                SetNameAndExtension(di, di.ItemName.LastIndexOf('.'));

                // Directories show their raw item name, while files show the display name taken
                // from their metadata.
                di.UIName = di.IsDirectoryType ? di.ItemName : di.ItemMetaData.DisplayName;
            }
        }
    }
}
