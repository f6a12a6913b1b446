/*
 * Base for elements that read saved client data from a directory. Subclasses supply the
 * subdirectory for a client (ExtractDockingPane) and the item object for a file (ExtractTemplate).
 * EditAssembly requires the metadata to list at least one saved client. For each proxy client it
 * then lists the files in DataPath combined with that client's subdirectory and turns each file
 * into an item in OutputData. A client with no files causes an exception if ClientIsMainASOrFP is
 * true for it; otherwise the gap is only reported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.IO;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using PRIRORA.StatusBarLib;
using PRIRORA.NetworkTypes;

namespace Project
{
    abstract class PackageOptionsConditionSet : WorkElement
    {
        protected static readonly SeverityTraceSource sm_oTrace = new SeverityTraceSource("ReadClientsDataWorkElement",
            SourceLevels.Information);

        private ProjectMetadata m_oMetadata;
        private string m_sDataPath;
        private List<ProxyClient> m_oProxyClients;
        private IEnumerable<string> m_oSavedClientTagNames;

        /// <summary>
        /// Builds the item object for one file from the client tag, the subdirectory and the file
        /// name without extension.
        /// </summary>
        protected abstract BinaryProjectItemData ExtractTemplate(string i_sClientTagName, string i_sItemSubdir, 
            string i_sItemName);
        /// <summary>
        /// Returns the subdirectory, relative to DataPath, that holds a client's files.
        /// </summary>
        protected abstract string ExtractDockingPane(ProxyClientDetails i_oDetails);

        protected PackageOptionsConditionSet(WorkElement i_oParent, string i_sDataPath, List<ProxyClient> i_oClients, 
            ProjectMetadata i_oMetadata)
            : base(i_oParent, "Read all client data from file")
        {
            DataPath = i_sDataPath;
            ProxyClients = i_oClients;
            Metadata = i_oMetadata;
            // The query is deferred, so it is evaluated against Metadata.SavedClients each time
            // SavedClientTagNames is used.
            SavedClientTagNames = Metadata.SavedClients.Select(k => k.TagName);
        }

        protected ProjectMetadata Metadata
        {
            get { return m_oMetadata; }
            private set { m_oMetadata = value; }
        }

        protected string DataPath
        {
            get { return m_sDataPath; }
            private set { m_sDataPath = value; }
        }

        protected List<ProxyClient> ProxyClients
        {
            get { return m_oProxyClients; }
            private set { m_oProxyClients = value; }
        }

        protected IEnumerable<string> SavedClientTagNames
        {
            get { return m_oSavedClientTagNames; }
            private set { m_oSavedClientTagNames = value; }
        }

        protected void EditAssembly()
        {
            sm_oTrace.TraceEvent(TraceEventType.Verbose, 0, 
                "ReadDataForClients called with saved metadata client tags: {0}", 
                SavedClientTagNames.AsString(false, true, " "));

            // This checks only that the metadata lists some saved client. The proxy clients are
            // not matched against those tags.
            if (SavedClientTagNames.Any())
            {
                // Clients are read in list order. An exception for one client stops reading for
                // the rest.
                foreach (ProxyClient oClient in ProxyClients)
                {
                    TryReadDataForClient(oClient);
                }
            }
            else
            {
                UserErrorMessage = "This showfile has no valid client data.";
                throw new InvalidOperationException("There is no valid saved client data in metadata");
            }
        }


        private void TryReadDataForClient(ProxyClient i_oClient)
        {
            sm_oTrace.TraceEvent(TraceEventType.Verbose, 0, "TryReadDataForClient called for {0}", i_oClient.Details.TagName);

            string sItemSubdir = ExtractDockingPane(i_oClient.Details);

            List<string> oItems = GetDataFileListForClient(sItemSubdir);
            if (oItems.Count > 0)
            {
                foreach (string sItemFileName in oItems)
                {
                    sm_oTrace.TraceEvent(TraceEventType.Verbose, 0, 
                        "ReadAllDataForClient reading file \"{0}\" for {1}", 
                        sItemFileName, i_oClient.Details.TagName);
                    // The extension is stripped from the file name. For example, "Item.dat" gives
                    // the item name "Item".
                    string sItemName = Path.GetFileNameWithoutExtension(sItemFileName);
                    // Items that implement IPerformsFileSystemOperations then load themselves with
                    // DataPath as the root. Other items are added as built.
                    BinaryProjectItemData oData = ExtractTemplate(i_oClient.Details.TagName, sItemSubdir, sItemName);
                    (oData as IPerformsFileSystemOperations)?.LoadFromFileSystem(DataPath);
                    // The item is added even when it does not load from the file system.
                    OutputData.Add(oData);
                }
            }
            else
            {
                // A client with no files is fatal only when ClientIsMainASOrFP is true for it.
                if (ProxyClientDetailsEx.ClientIsMainASOrFP(i_oClient.Details))
                {
                    sm_oTrace.TraceEvent(TraceEventType.Error, 0, 
                        "GetDataFileListForClient did not find any loadable data for client {0} in show {1}", 
                        i_oClient.Details.TagName, Metadata.Name);
                    UserErrorMessage = "No data found for " + i_oClient.Details.TagName + 
                        " during a showfile load command.";
                    throw new InvalidOperationException(
                        "Missing data for local client " + i_oClient.Details.TagName);
                }

                // For other clients the gap is not fatal. Only processing servers get a long
                // status-bar message, while every such client is traced.
                string sErrMsg = "No data found for " + i_oClient.Details.MachineName + ":" + 
                    i_oClient.Details.TagName + " during load command.";
                if (i_oClient.Details.Type == ComponentType.ProcessingServer)
                {
                    StatusBar.SendMessage(new StatusMsgEventArgs(sErrMsg, MsgAssignerArgs.StatusMessageDuration.Long));
                }
                sm_oTrace.TraceEvent(TraceEventType.Information, 0, sErrMsg);
            }
        }

        private List<string> GetDataFileListForClient(string i_sItemSubdir)
        {
            // The subdirectory is resolved under DataPath.
            var sItemDirectoryName = Path.Combine(DataPath, i_sItemSubdir);
            return ChangeSolution(sItemDirectoryName);
        }

        protected List<string> ChangeSolution(string i_sDirectory)
        {
            // A missing directory gives an empty list, which the caller treats the same as a
            // directory with no files.
            if (Directory.Exists(i_sDirectory))
            {
                return Directory.EnumerateFiles(i_sDirectory).ToList();
            }
            return new List<string>();
        }

    }
}
