/*
 * Registers a PROJECTS group of console commands and sends each one to the project server reached
 * through Singleton<StubProviderServerLayout>.Instance.Server. The constructor creates the
 * metadata reader before registering the commands, so the reader exists before any handler can
 * run. Handlers that take arguments read them by the same names given to TextFileManager at
 * registration. They print what they were given and then call server methods that queue the work.
 * The server's status event feeds OnCommandStatus, which reports on the command named by the last
 * CANCEL and, when diagnostics are on, on finished commands.
 */
namespace Project
{
    using System;
using System.Collections.Generic;

    using PRIRORA.CmdInterp;
    using System.Linq;

    using PRIRORA.CmdInterp.CommandLibrary;
    using PRIRORA.Options;
    using PRIRORA.TalbeVik.FileSystem;
    using PRIRORA.TalbeVik.IPAddress;

    using PRIRORA.NetworkTypes;
    using PRIRORA.TalbeVik;
    using PRIRORA.UtilsLib;
    using System.IO;
    using PRIRORA.ProjectLib;

    using Utils;

    using AvailableCommands = PRIRORA.CmdInterp.AvailableCommands;
    using DriveInfo = PRIRORA.CmdInterp.DriveInfo;
    using PRIRORA.NetworkUtils;

    /// <remarks />
    internal class AddinManagerServerLayout : FileSystemDiags
    {
        private const string CommandGroupName = "PROJECTS";
        private const string CommandGroupDescription = "Projects system";

        /// <summary>
        /// Off by default. It only gates the finished-command output in OnCommandStatus, not the
        /// cancel-state lines printed before that check.
        /// </summary>
        private bool diagnosticFeedback = false;

        /// <summary>
        /// Id of the latest CANCEL target. CancelCommand writes it and OnCommandStatus reads it. It
        /// stays -1 until the first CANCEL and is never reset, so later status updates for that id
        /// keep printing.
        /// </summary>
        private int cancelCommandId = -1;

    
        private MenuItemFactoryServerLayout metadataReader;

    
        public AddinManagerServerLayout()
            : base(PathDictionaryServerLayout.DetachWindow, CommandGroupName, CommandGroupDescription)
        {
            this.metadataReader = new MenuItemFactoryServerLayout();
            this.RegisterCommands();
        }

        private void RegisterCommands()
        {
            // Each entry pairs a command keyword and help text with its handler. The first
            // TextFileManager argument is the name a handler later passes to UncheckMethod or
            // ExitActivator, so renaming only one side breaks the argument lookup.
            var list = Singleton<PathConverter>.Instance.OrderStream(CommandGroupName, CommandGroupDescription);

            list.CheckMenuItem(new TreeNodeSerializer("CLEAR", "Clear all Clients", this.ClearAll));
            list.CheckMenuItem(new TreeNodeSerializer("CHECK", "Check for unsaved changes", this.CheckUnsaved));
            list.CheckMenuItem(
                new TreeNodeSerializer(
                    "SAVE",
                    "Save all Clients",
                    this.SaveAll,
                    new TextFileManager("save file", "Save file")));
            list.CheckMenuItem(
                new TreeNodeSerializer(
                    "LOAD",
                    "Load all Clients",
                    this.LoadAll,
                    new TextFileManager("load file", "Load file")));
            list.CheckMenuItem(new TreeNodeSerializer("BGND", "Queue a background save", this.QueueBackgroundSave));
            list.CheckMenuItem(new TreeNodeSerializer("INFO", "Get project system current info", this.ShowInfo));
            list.CheckMenuItem(new TreeNodeSerializer("DIAG", "Toggle command diagnostic feedback", this.ToggleDiagnostics));
            list.CheckMenuItem(
                new TreeNodeSerializer(
                    "CLIENTCOPY",
                    "Copy data from one client to another",
                    this.CopyClient,
                    new TextFileManager("source", "source client"),
                    new TextFileManager("dest", "dest client")));
            list.CheckMenuItem(
                new TreeNodeSerializer(
                    "CANCEL",
                    "Try to cancel a command",
                    this.CancelCommand,
                    new TextFileManager("cmd id", "Command ID to cancel")));
            list.CheckMenuItem(new TreeNodeSerializer("LSM", "List show files and directories, with any found metadata.", this.ListShowFiles));

            // Subscribing to the server's status relay, exposed as CleanAddin, routes status
            // updates into OnCommandStatus. Nothing in this class unsubscribes.
            Singleton<StubProviderServerLayout>.Instance.Server.CleanAddin.outputLength += this.OnCommandStatus;
        }

        private void CopyClient(DriveInfo command)
        {
            string source = "";
            string dest = "";

            // Both reads use the argument names registered for CLIENTCOPY, so they must match
            // "source" and "dest" exactly.
            command.UncheckMethod("source", out source);
            command.UncheckMethod("dest", out dest);

            Console.WriteLine("Copy {0} to {1}", source, dest);

            WindowDictionaryServerLayout sourceClient = Singleton<StubProviderServerLayout>.Instance.Server.Clients.UpdateDisk(source);
            WindowDictionaryServerLayout destClient = Singleton<StubProviderServerLayout>.Instance.Server.Clients.UpdateDisk(dest);
            // If UpdateDisk returns null for either name, nothing is handed to the server and only
            // this message is printed.
            if (sourceClient == null || destClient == null)
            {
                Console.WriteLine("Bad clients for copy");
                return;
            }

            // The server wraps both clients in an IconEditorServerLayout and passes it to its
            // command queue. The integer it returns is discarded here.
            Singleton<StubProviderServerLayout>.Instance.Server.CopyEmulator(sourceClient, destClient);
        }

        private void ToggleDiagnostics()
        {
            this.diagnosticFeedback = !this.diagnosticFeedback;
            Console.WriteLine("Diagnostic feedback = " + this.diagnosticFeedback);
        }

        private void CancelCommand(DriveInfo command)
        {
            // The parsed id is stored in the field before the request is made, so OnCommandStatus
            // can match later status updates against it. The printed result is whatever
            // AttachContext returns.
            command.ExitActivator("cmd id", out this.cancelCommandId);
            PageEditorServerLayout result = Singleton<StubProviderServerLayout>.Instance.Server.AttachContext(this.cancelCommandId);
            Console.WriteLine("CancelCmd: cancel request result is {0}", result);
        }

        private void OnCommandStatus(object sender, NodeSerializerServerLayout e)
        {
            var state = e.Data;

            // This check comes before the diagnostics gate, so cancel-state lines print even with
            // DIAG off.
            if (state.Id == this.cancelCommandId)
            {
                Console.WriteLine("RequestHandler: current cancel request state is {0}", state.State);
            }

            if (!this.diagnosticFeedback)
            {
                return;
            }

            // Only updates whose State equals AssistantInvokerServerLayout.wrapperDisposed are
            // reported. The description is printed first, then one line for each element of
            // state.Result.
            if (state.State == AssistantInvokerServerLayout.wrapperDisposed)
            {
                Console.WriteLine("** Command Finished: {0} **", state.CommandDescription);
                foreach (var res in state.Result)
                {
                    Console.WriteLine("Finished command data: {0}", res);
                }
            }
        }

        private void ClearAll()
        {
            // Queues the server's clear command and drops the returned value. Progress then shows
            // only through OnCommandStatus when diagnostics are on.
            Singleton<StubProviderServerLayout>.Instance.Server.NavigateDialog();
        }

        private void ShowInfo()
        {
            // The second placeholder is empty when State.CleanAddin is true and otherwise says the
            // project file is missing. The client summary after it comes from Clients.QuoteAddin.
            Console.WriteLine(
                "Current project path is {0} {1}",
                Singleton<StubProviderServerLayout>.Instance.Server.State.SortReference,
                Singleton<StubProviderServerLayout>.Instance.Server.State.CleanAddin ? string.Empty : "(File does not exist)");

            Singleton<StubProviderServerLayout>.Instance.Server.Clients.QuoteAddin();
        }

        private void CheckUnsaved()
        {
            Singleton<StubProviderServerLayout>.Instance.Server.UpdateDisk();
        }

        private void SaveAll(DriveInfo command)
        {
            string save = "";
            command.UncheckMethod("save file", out save);
            // Path.Combine anchors a relative argument under the base directory also passed to the
            // base constructor. With base B and argument p.xml the server gets B\p.xml, but a
            // rooted argument such as D:\p.xml replaces B entirely.
            save = Path.Combine(PathDictionaryServerLayout.DetachWindow, save);
            Console.WriteLine("About to save to {0}", save);

            // InsertSymbol throws when the target's directory does not exist, and nothing here
            // catches that.
            Singleton<StubProviderServerLayout>.Instance.Server.InsertSymbol(save);
        }

        private void QueueBackgroundSave()
        {
            // No priority is passed, so the background save is queued with a null priority.
            Singleton<StubProviderServerLayout>.Instance.Server.CheckMenuItem();
        }

        private void LoadAll(DriveInfo command)
        {
            string load = "";
            command.UncheckMethod("load file", out load);
            load = Path.Combine(PathDictionaryServerLayout.DetachWindow, load);
            Console.WriteLine("About to load from {0}", load);

            // AttachNode throws if the combined path is not an existing file. On success it also
            // queues a lowest-priority background save after the load.
            Singleton<StubProviderServerLayout>.Instance.Server.AttachNode(load);
        }
        private void ListShowFiles()
        {
            // m_browsePath comes from the FileSystemDiags base class, so LSM lists whatever
            // directory that base currently points at.
            List<DirItem> dirs = FileSystemFuncs.GetDirContents(m_browsePath, null);

            Console.WriteLine("In directory: {0}", m_browsePath.CurPos);
            foreach (var info in dirs)
            {
                if (!info.IsDirectoryType)
                {
                    // Metadata is read only for non-directory entries and is stored back on the
                    // DirItem before its fields are printed.
                    info.ItemMetaData = this.metadataReader.UncheckMethod(info.ItemFullPath);
                    Console.WriteLine("File: {0}: Mod time:{1}", info.ItemName, info.ItemMetaData.ModTime);
                    Console.WriteLine("Info: {0}, {1}, {2}", info.ItemMetaData.Product, info.ItemMetaData.Model, info.ItemMetaData.SampleRate);
                    Console.WriteLine("Vers: File:{0}, System:{1}", info.ItemMetaData.DataVersionInfo, info.ItemMetaData.SystemVersionInfo);

                }
                else
                {
                    Console.WriteLine("Dir: {0}", info.ItemName);
                }
                // A blank line separates one entry from the next.
                Console.WriteLine();
            }
        }
    }
}
