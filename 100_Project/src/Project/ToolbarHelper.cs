namespace Project
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using PRIRORA.CmdInterp;
    using PRIRORA.NetworkTypes.DirectData;
    using PRIRORA.TalbeVik;
    using PRIRORA.TalbeVik.FileSystem;
    using PRIRORA.UtilsLib;
    using Utils;

    /// <summary>
    /// This class is a utility class to help the project system toolbar.
    /// </summary>
    internal class ToolbarHelper : FileSystemDiags
    {
        /// <summary>
        /// The command group name for the toolbar helper
        /// </summary>
        private const string commandGroup = "PROJECTS";

        /// <summary>
        /// The command group description for the toolbar helper
        /// </summary>
        private const string commandGroupDescription = "Projects system";

        /// <summary>
        /// Is diagnostic feedback enabled?
        /// </summary>
        private bool diagnosticFeedback;
        
        /// <summary>
        /// Cancel request id
        /// </summary>
        private int cancelRequestId = -1;

        /// <summary>
        /// Initializes a new instance of the ToolbarHelper class.
        /// </summary>
        public ToolbarHelper()
            : base(BitmapEventArgsAspectToken.JoinSymbol, commandGroup, commandGroupDescription)
        {
            // Runs in the constructor so every command is in place, and the finish handler
            // attached, as soon as the instance exists.
            RegisterCommands();
        }

        /// <summary>
        /// Does work for the constructor of this class.
        /// </summary>
        private void RegisterCommands()
        {
            // All commands below are registered under the same group name and description given to
            // the base class.
            DatabaseSite databaseSite
                = Singleton<DatabaseScope>.Instance.AddSolution(commandGroup, commandGroupDescription);

            databaseSite.SelectIcon(new ToolbarOptions(
                "CLEAR", "Clear all Clients", this.ClearClients));
            databaseSite.SelectIcon(new ToolbarOptions(
                "CHECK", "Check for unsaved changes", this.CheckUnsavedChanges));
            databaseSite.SelectIcon(new ToolbarOptions(
                "SAVE", "Save all Clients", this.SaveClients, new StubInfo("save file", "Save file")));
            databaseSite.SelectIcon(new ToolbarOptions(
                "LOAD", "Load all Clients", this.LoadClients, new StubInfo("load file", "Load file")));
            databaseSite.SelectIcon(new ToolbarOptions(
                "BGND", "Queue a background save", this.QueueBackgroundSave));
            databaseSite.SelectIcon(new ToolbarOptions(
                "INFO", "Get project system current info", this.ReportInfo));
            databaseSite.SelectIcon(new ToolbarOptions(
                "DIAG", "Toggle command diagnostic feedback", this.ToggleDiagnostics));
            databaseSite.SelectIcon(new ToolbarOptions(
                "CLIENTCOPY", "Copy data from one client to another", this.CopyClient,
                new StubInfo("source", "source client"), new StubInfo("dest", "dest client")));
            databaseSite.SelectIcon(new ToolbarOptions(
                "CANCEL", "Try to cancel a command", this.CancelCommand, new StubInfo("cmd id", "Command ID to cancel")));

            // Subscribing here means every finished command reaches OnCommandFinished, not only
            // commands started from this group.
            Singleton<TreeNodeManager>.Instance.Server.ShowDevice.session += this.OnCommandFinished;
        }

        /// <summary>
        /// Copies clients
        /// </summary>
        /// <param name="request"> Command request </param>
        private void CopyClient(PluginTable request)
        {
            string sender1 = "";
            string sender2 = "";

            // The names read here must match the StubInfo names registered for CLIENTCOPY, or the
            // values are not found.
            request.ExitXmlFile("source", out sender1);
            request.ExitXmlFile("dest", out sender2);

            Console.WriteLine("Copy {0} to {1}", sender1, sender2);

            ControlManager client1
                = Singleton<TreeNodeManager>.Instance.Server.SaveStub.QuoteStub(sender1);

            ControlManager client2
                = Singleton<TreeNodeManager>.Instance.Server.SaveStub.QuoteStub(sender2);

            // Nothing is copied unless both the source and the destination client are found.
            if (client1 == null || client2 == null)
            {
                Console.WriteLine("Bad clients for copy");
            }
            else
            {
                // The destination is wrapped in a one-item list, so one source is copied to that
                // single client.
                Singleton<TreeNodeManager>.Instance.Server.ExtractTextFile(client1, new List<ControlManager> { client2 });
            }
        }

        /// <summary>
        /// Toggles diagnostic feedback.
        /// </summary>
        private void ToggleDiagnostics()
        {
            this.diagnosticFeedback = !this.diagnosticFeedback;
            Console.WriteLine("Diagnostic feedback = " + this.diagnosticFeedback);
        }

        /// <summary>
        /// Cancels a command
        /// </summary>
        /// <param name="request"> Command request </param>
        private void CancelCommand(PluginTable request)
        {
            // The id is stored in a field so OnCommandFinished can later recognise the finish
            // event of that same command.
            request.ShowDevice("cmd id", out this.cancelRequestId);
            DialogTree result = Singleton<TreeNodeManager>.Instance.Server.QuoteDeployment(this.cancelRequestId);
            Console.WriteLine("CancelCmd: cancel request result is {0}", result);
        }

        /// <summary>
        /// Called when a command has finished
        /// </summary>
        /// <param name="sender"> Event sender </param>
        /// <param name="args"> Command result </param>
        private void OnCommandFinished(object sender, ToolbarInvoker args)
        {
            // The cancel state is printed whether or not diagnostics are on, because this check
            // comes before the diagnostic return.
            if (args.Data.Id == this.cancelRequestId)
            {
                // This is the cancel request, check the status
                Console.WriteLine("RequestHandler: current cancel request state is {0}", args.Data.State);
            }

            // With diagnostics off, only the cancel state above is reported.
            if (!this.diagnosticFeedback)
            {
                return;
            }

            // Command details and result data are printed only for commands that finish in this
            // one state.
            if (args.Data.State == StubHelper.uriHandle)
            {
                Console.WriteLine("** Command Finished: {0} **", args.Data.CommandDescription);

                foreach (WorkElementData data in args.Data.Result)
                {
                    Console.WriteLine("Finished command data: {0}", data);
                }
            }
        }

        /// <summary>
        /// Clears all the nodes!
        /// </summary>
        private void ClearClients()
        {
            Singleton<TreeNodeManager>.Instance.Server.QuoteStub();
        }

        /// <summary>
        /// Reports project path
        /// </summary>
        private void ReportInfo()
        {
            // An empty suffix is printed when the project file exists, so the path is shown alone.
            Console.WriteLine("Current project path is {0} {1}",
                Singleton<TreeNodeManager>.Instance.Server.State.SaveStub,
                Singleton<TreeNodeManager>.Instance.Server.State.ReplaceToolbar ? string.Empty : "(File does not exist)");

            Singleton<TreeNodeManager>.Instance.Server.SaveStub.ExtractToolbar();
        }

        /// <summary>
        /// Checks for unsaved changes
        /// </summary>
        private void CheckUnsavedChanges()
        {
            Singleton<TreeNodeManager>.Instance.Server.SelectIcon();
        }

        /// <summary>
        /// Saves configuration
        /// </summary>
        /// <param name="request"> Command request </param>
        private void SaveClients(PluginTable request)
        {
            string path = string.Empty;

            request.ExitXmlFile("save file", out path);
            // The given name is combined with the base path, so a relative name resolves under it;
            // if the name is rooted, Path.Combine returns that name unchanged.
            path = Path.Combine(BitmapEventArgsAspectToken.JoinSymbol, path);

            Console.WriteLine("About to save to {0}", path);
            Singleton<TreeNodeManager>.Instance.Server.SortVector(path);
        }

        /// <summary>
        /// Begins an asynchronous save
        /// </summary>
        private void QueueBackgroundSave()
        {
            // The background save is queued with a null argument.
            Singleton<TreeNodeManager>.Instance.Server.ClearPlugin(null);
        }

        /// <summary>
        /// Loads configuration
        /// </summary>
        /// <param name="request"> Command request </param>
        private void LoadClients(PluginTable request)
        {
            string path = string.Empty;

            request.ExitXmlFile("load file", out path);
            // Resolved the same way as the save path, so a name given to SAVE can be passed back
            // to LOAD.
            path = Path.Combine(BitmapEventArgsAspectToken.JoinSymbol, path);

            Console.WriteLine("About to load from {0}", path);
            Singleton<TreeNodeManager>.Instance.Server.ReplaceToolbar(path);
        }
    }
}
