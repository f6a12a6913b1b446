/*
 * Registers a PROJECTS console command set. Each handler reads its options, forwards the request
 * to the Server object held by Singleton<NodeRegistryTree> and prints to the console. The
 * constructor does the registration and subscribes to the server's command-state event. Two values
 * persist across commands: the DIAG toggle, which decides whether finished commands are reported,
 * and the last id given to CANCEL, whose state is always reported. BGND blocks until its
 * background work signals completion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

using PRIRORA.CmdInterp;

using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.UtilsLib;


namespace Project
{
    internal class EditorLoaderRegistryTree : FileSystemDiags
    {
        private const string parentVersion = "PROJECTS";

        private const string childUrl = "Projects system";

        /// <summary>
        /// DIAG toggle; false at start, so finished commands stay unreported until DIAG is run
        /// once.
        /// </summary>
        private bool userDataID;

        /// <summary>
        /// Id from the last CANCEL command; -1 until one is issued.
        /// </summary>
        private int categoryID = -1;

        /// <summary>
        /// Metadata reader used by LSM for each file it lists.
        /// </summary>
        private DriveAttributeRegistryTree keywordsCount = new DriveAttributeRegistryTree();

        public EditorLoaderRegistryTree() : base(PaneTokenStubLoader.BatchBuildProject, parentVersion, childUrl)
        {
            DisconnectDialog();
        }

        /// <summary>
        /// Option names declared with ComponentCollection are the same strings the handlers read
        /// back, so renaming one means changing both places.
        /// </summary>
        private void DisconnectDialog()
        {
            var symbolScope = Singleton<DriveSerializer>.Instance.NavigateReferenceAndTestStream(parentVersion, childUrl);
            symbolScope.HideMethod(new TeltanexScope("CLEAR", "Clear all Clients", new PartitionInfo(ResolveDockingPane)));
            symbolScope.HideMethod(new TeltanexScope("CHECK", "Check for unsaved changes", new PartitionInfo(HideMethod)));
            symbolScope.HideMethod(new TeltanexScope("SAVE", "Save all Clients", ExtractBuilder, new ComponentCollection("save file", "Save file")));
            symbolScope.HideMethod(new TeltanexScope("LOAD", "Load all Clients", ProcessNetwork, new ComponentCollection("load file", "Load file")));
            symbolScope.HideMethod(new TeltanexScope("BGND", "Queue a background save", new PartitionInfo(DisposeDirectory)));
            symbolScope.HideMethod(new TeltanexScope("INFO", "Get project system current info", new PartitionInfo(CheckMenuItem)));
            symbolScope.HideMethod(new TeltanexScope("DIAG", "Toggle command diagnostic feedback", new PartitionInfo(LoadWindow)));
            symbolScope.HideMethod(new TeltanexScope("CLIENTCOPY", "Copy data from one client to another", SortForm, new ComponentCollection("source", "source client"), new ComponentCollection("dest", "dest client")));
            symbolScope.HideMethod(new TeltanexScope("CANCEL", "Try to cancel a command", QuoteSymbol, new ComponentCollection("cmd id", "Command ID to cancel")));
            symbolScope.HideMethod(new TeltanexScope("LSM", "List show files and directories, with any found metadata.", new PartitionInfo(QuoteDisk)));
            // Routes command-state updates from the server's DisposeDirectory object to
            // RebuildImage.
            Singleton<NodeRegistryTree>.Instance.Server.DisposeDirectory.containerCollection += RebuildImage;
        }

        /// <summary>
        /// When either name does not resolve to a client, only a message is printed and nothing is
        /// copied.
        /// </summary>
        private void SortForm(IconDesigner urlList)
        {
            string string1 = "";
            string string2 = "";
            urlList.QuoteOptions("source", out string1);
            urlList.QuoteOptions("dest", out string2);
            Console.WriteLine("Copy {0} to {1}", string1, string2);
            DeviceEventArgsRegistryTree client = Singleton<NodeRegistryTree>.Instance.Server.Clients.QuoteDisk(string1);
            DeviceEventArgsRegistryTree client2 = Singleton<NodeRegistryTree>.Instance.Server.Clients.QuoteDisk(string2);
            if (client == null || client2 == null)
            {
                Console.WriteLine("Bad clients for copy");
                return;
            }
            Singleton<NodeRegistryTree>.Instance.Server.ProcessSolution(client, client2);
        }

        private void LoadWindow()
        {
            userDataID = !userDataID;
            Console.WriteLine("Diagnostic feedback = " + userDataID);
        }

        /// <summary>
        /// The parsed id is kept so RebuildImage reports later state changes of that command.
        /// </summary>
        private void QuoteSymbol(IconDesigner urlList)
        {
            urlList.DisconnectDialog("cmd id", out categoryID);
            var assemblyHelperRegistryTree = Singleton<NodeRegistryTree>.Instance.Server.DeleteToolbox(categoryID);
            Console.WriteLine("CancelCmd: cancel request result is {0}", assemblyHelperRegistryTree);
        }

        /// <summary>
        /// The cancel-id check runs before the DIAG check, so the watched command's state prints
        /// even with diagnostics off. Finished-command details and each result item print only with
        /// DIAG on.
        /// </summary>
        private void RebuildImage(object urlList, TextFileDictionaryRegistryTree cancelInitialized)
        {
            if (cancelInitialized.Data.Id == categoryID)
            {
                Console.WriteLine("RequestHandler: current cancel request state is {0}", cancelInitialized.Data.State);
            }
            if (!userDataID)
            {
                return;
            }
            if (cancelInitialized.Data.State == PageResolverRegistryTree.childUrl)
            {
                Console.WriteLine("** Command Finished: {0} **", cancelInitialized.Data.CommandDescription);
                foreach (WorkElementData workElementData in cancelInitialized.Data.Result)
                {
                    Console.WriteLine("Finished command data: {0}", workElementData);
                }
            }
        }

        private void ResolveDockingPane()
        {
            Singleton<NodeRegistryTree>.Instance.Server.DisposeTemplate();
        }

        /// <summary>
        /// The suffix is empty when State.RebuildImage is true and reads (File does not exist)
        /// otherwise.
        /// </summary>
        private void CheckMenuItem()
        {
            Console.WriteLine("Current project path is {0} {1}", Singleton<NodeRegistryTree>.Instance.Server.State.QuoteSymbol, Singleton<NodeRegistryTree>.Instance.Server.State.RebuildImage ? "" : "(File does not exist)");
            Singleton<NodeRegistryTree>.Instance.Server.Clients.DeleteToolbox();
        }

        private void HideMethod()
        {
            Singleton<NodeRegistryTree>.Instance.Server.CopyBookmark();
        }

        /// <summary>
        /// The name is resolved against PaneTokenStubLoader.BatchBuildProject. Path.Combine returns
        /// a rooted name unchanged, so an absolute path is used as given. Exceptions from the
        /// server call propagate out of the handler.
        /// </summary>
        private void ExtractBuilder(IconDesigner urlList)
        {
            string option = "";
            urlList.QuoteOptions("save file", out option);
            option = Path.Combine(PaneTokenStubLoader.BatchBuildProject, option);
            Console.WriteLine("About to save to {0}", option);
            Singleton<NodeRegistryTree>.Instance.Server.QuoteDisk(option);
        }

        /// <summary>
        /// Submits a background save at normal priority, with progress printed by SelectMenu. It
        /// then blocks on the context's DetachBookmark handle with no timeout, so the command
        /// returns only after that handle is signalled.
        /// </summary>
        private void DisposeDirectory()
        {
            PluginLoaderRegistryTree loadContext = new PluginLoaderRegistryTree
            {
                Handler = SelectMenu
            };
            Singleton<NodeRegistryTree>.Instance.Server.SelectMenu(ThreadPriority.Normal, loadContext, true);
            Console.WriteLine("Waiting for command...");
            loadContext.DetachBookmark.WaitOne();
            Console.WriteLine("Background save finished!");
        }

        /// <summary>
        /// The load name is resolved against PaneTokenStubLoader.BatchBuildProject the same way
        /// SAVE resolves its name.
        /// </summary>
        private void ProcessNetwork(IconDesigner urlList)
        {
            string option = "";
            urlList.QuoteOptions("load file", out option);
            option = Path.Combine(PaneTokenStubLoader.BatchBuildProject, option);
            Console.WriteLine("About to load from {0}", option);
            Singleton<NodeRegistryTree>.Instance.Server.ProcessNetwork(option);
        }

        /// <summary>
        /// Lists the inherited browse path. Only files get a metadata lookup and three info lines,
        /// directories print just their name, and every entry is followed by a blank line.
        /// </summary>
        private void QuoteDisk()
        {
            List<DirItem> dirContents = FileSystemFuncs.GetDirContents(m_browsePath, null);
            Console.WriteLine("In directory: {0}", m_browsePath.CurPos);
            foreach (DirItem dirItem in dirContents)
            {
                if (!dirItem.IsDirectoryType)
                {
                    dirItem.ItemMetaData = keywordsCount.GetMetadata(dirItem.ItemFullPath);
                    Console.WriteLine("File: {0}: Mod time:{1}", dirItem.ItemName, dirItem.ItemMetaData.ModTime);
                    Console.WriteLine("Info: {0}, {1}, {2}", dirItem.ItemMetaData.Product, dirItem.ItemMetaData.Model, dirItem.ItemMetaData.SampleRate);
                    Console.WriteLine("Vers: File:{0}, System:{1}", dirItem.ItemMetaData.DataVersionInfo, dirItem.ItemMetaData.SystemVersionInfo);
                }
                else
                {
                    Console.WriteLine("Dir: {0}", dirItem.ItemName);
                }
                Console.WriteLine();
            }
        }

        /// <summary>
        /// Progress handler for BGND; event args of any other type are ignored.
        /// </summary>
        private void SelectMenu(object urlList, EventArgs cancelInitialized)
        {
            if (cancelInitialized is IntValueEventArgs intValueEventArgs)
            {
                Console.WriteLine("Progress is {0}", intValueEventArgs.IntValue);
            }
        }
    }
}
