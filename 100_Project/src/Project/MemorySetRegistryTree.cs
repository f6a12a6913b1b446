/*
 * Presents a file browser as an assigner function. Display input is forwarded to a
 * ControlOptionsRegistryTree controller, and the public methods carry browse data, progress
 * notices and messages back out. The class subscribes to the server's file-operation and
 * project-path events. The active project file becomes the controller's only banned path, and each
 * file-operation update is compared with the previous one so that refreshes, error reports and
 * completion messages are issued once per change.
 */
using System;
using System.Collections.Generic;

using PRIRORA.ModalDialogLib;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.TalbeVik.FileSystem;

namespace Project
{
    public class MemorySetRegistryTree : AssignerFunction, IFileBrowserDisplayHandler
    {
        private readonly ControlOptionsRegistryTree browserController;

        /// <summary>
        /// Starts as a fresh instance, so the first update is compared with its default values.
        /// </summary>
        GroupStackRegistryTree lastOperationData = new GroupStackRegistryTree();
        private readonly FileResolverRegistryTree operationNotice = new FileResolverRegistryTree();

        public MemorySetRegistryTree(
            string name,
            AssignerRegularity regularity,
            int index,
            int subIndex,
            DisplayAs displayAs)
            : base(
                name,
                regularity,
                index,
                subIndex,
                displayAs,
                null,
                InputValidity.inputValidity_LocallyValidated,
                OutputValidity.outputValidity_Validated,
                DisplayUnits.None,
                LedColourType.Off,
                true)
        {
            browserController = new ControlOptionsRegistryTree(this, new ControlOptionsRegistryTree.ProcessEditorRegistryTree());
            // Runs before the event subscriptions, so the browser is populated before any update
            // can arrive.
            browserController.UpdateBrowser();

            // Server is assigned only by NodeRegistryTree.SaveMemoryAndTestStream, which must run
            // before this constructor or these lines throw.
            Singleton<NodeRegistryTree>.Instance.Server.DisposeDirectory.queryCache += OnFileOperationChanged;
            Singleton<NodeRegistryTree>.Instance.Server.State.containerCollection += OnProjectPathChanged;
        }

        protected override void Input(ValueEventArgs e)
        {
            browserController.InputFromDisplay(e);
        }

        public void SendBrowseData(FileNavigatorAssignerArgs guiData)
        {
            SendToDisplays(guiData);
        }

        public void SetCommandInProgress(FileCommand cmd)
        {
            // Only Delete and Move post a notice, such as "Delete operation in progress"; other
            // commands leave the notice as it was.
            if( cmd == FileCommand.Delete ||
                cmd == FileCommand.Move)
            { 
                operationNotice.DetachBookmark(string.Format("{0} operation in progress", cmd));
            }
        }

        public void ClearCommandInProgress()
        {
            operationNotice.JoinAspect();
        }

        public void ReportError(string errorStr)
        {
            StatusBar.ServerDictionaryRegistryTree.DeployDeviceAndTestStream(new ErrorMsgEventArgs(errorStr, 15));
        }

        public void ToggleSymbolAndTestStream(string message)
        {
            StatusBar.ServerDictionaryRegistryTree.DeployDeviceAndTestStream(new StatusMsgEventArgs(message, 15));
        }

        private void OnProjectPathChanged(object sender, TextValueEventArgs e)
        {

            // The event argument is ignored and the path is read again from the server state. A
            // blank path clears the banned list.
            string showFile = Singleton<NodeRegistryTree>.Instance.Server.State.QuoteSymbol;
            if (string.IsNullOrWhiteSpace(showFile))
            {
                browserController.BannedPathsInfo = null;
                return;
            }

            browserController.BannedPathsInfo = new List<Tuple<string, string>> { new Tuple<string, string>(showFile, "Active showfile") };
        }

        private void OnFileOperationChanged(object sender, DockingPaneStreamRegistryTree e)
        {
            // Refreshes only when the state changes, passing the inverse of ShowPopup.
            if (e.Data.State != lastOperationData.State)
            {
                browserController.RebuildImage(!e.ShowPopup);
            }

            // Each distinct, non-blank error message is reported once; repeating the same message
            // does not report it again.
            if (e.Data.ErrorMessage != lastOperationData.ErrorMessage &&
                !string.IsNullOrWhiteSpace(e.Data.ErrorMessage))
            {
                ReportError(e.Data.ErrorMessage);
            }

            if (e.Data.State == PageResolverRegistryTree.childUrl &&
                e.Data.ExecPhase == ResourceQueueRegistryTree.cancelInitialized &&
                e.Data.ExecStatus == ActivatorEventArgsRegistryTree.parentVersion)
            {
                ToggleSymbolAndTestStream(e.Data.CommandDescription + " Finished OK");
            }


            // Stored so the next update is compared against this one.
            lastOperationData = e.Data;
        }
    }
}
