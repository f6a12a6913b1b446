/*
 * Base for reading saved client data from a showfile directory into output items. ExitDisk checks
 * that the metadata lists saved clients, then reads each proxy client in turn. The subclass's
 * SplitStream names the client's subdirectory under DataPath, and the subclass's CheckContext
 * turns each file found there into one item. Items that do file-system work then load their
 * content from DataPath. A missing directory counts as no files, and whether that fails the read
 * depends on the kind of client.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.TalbeVik;
using PRIRORA.Severity;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;
using ProjectLib = PRIRORA.ProjectLib;

namespace Project
{
   internal abstract class ImageConverterMemoryResolver : ProjectLib.WorkElement
   {
      private ProjectMetadata metadata;
      private string dataPath;
      private List<ProxyClient> proxyClients;
      private IEnumerable<string> savedClientTagNames;

      protected abstract BinaryProjectItemData CheckContext(string clientTagName, string clientDir, string itemName);
      protected abstract string SplitStream(ProxyClientDetails details);

      protected ImageConverterMemoryResolver(WorkElement parent, string path,
                                         List<ProxyClient> clients,
                                         ProjectMetadata projectMetadata) : base(parent, "Read all client data from file")
      {
         DataPath = path;
         ProxyClients = clients;
         Metadata = projectMetadata;
         // This is a deferred LINQ query over SavedClients, so it is evaluated again each time it
         // is enumerated, both in the trace and in the Any check.
         SavedClientTagNames = Metadata.SavedClients.Select(client => client.TagName);
      }

      protected static readonly SeverityTraceSource urlInstance =
         new SeverityTraceSource("ReadClientsDataWorkElement", SourceLevels.Information);

      protected ProjectMetadata Metadata
      {
         get
         {
            return metadata;
         }
         private set
         {
            metadata = value;
         }
      }
      protected string DataPath
      {
         get
         {
            return dataPath;
         }
         private set
         {
            dataPath = value;
         }
      }
      protected List<ProxyClient> ProxyClients
      {
         get
         {
            return proxyClients;
         }
         private set
         {
            proxyClients = value;
         }
      }
      protected IEnumerable<string> SavedClientTagNames
      {
         get
         {
            return savedClientTagNames;
         }
         private set
         {
            savedClientTagNames = value;
         }
      }

      protected void ExitDisk()
      {
         urlInstance.TraceEvent(TraceEventType.Verbose, 0,
                              "ReadDataForClients called with saved metadata client tags: {0}", SavedClientTagNames.AsString(
                                                                                                                      false,
                                                                                                                      true,
                                                                                                                      " "));
         // With no saved tags the whole read fails with a user-facing message. Otherwise every
         // client in ProxyClients is read, whether or not its tag appears among the saved ones.
         if ( SavedClientTagNames.Any() )
         {
            foreach ( ProxyClient client in ProxyClients )
            {
               ReadDataForClient(client);
            }
         }
         else
         {
            UserErrorMessage = "This showfile has no valid client data.";
            throw new InvalidOperationException("There is no valid saved client data in metadata");
         }
      }

      private void ReadDataForClient(ProxyClient client)
      {
         urlInstance.TraceEvent(TraceEventType.Verbose, 0, "TryReadDataForClient called for {0}",
                              client.Details.TagName);
         string clientDir = SplitStream(client.Details);
         List<string> files = GetDataFileListForClient(clientDir);

         if ( files.Any() )
         {
            foreach ( string file in files )
            {
               urlInstance.TraceEvent(TraceEventType.Verbose, 0,
                                    "ReadAllDataForClient reading file \"{0}\" for {1}", file,
                                    client.Details.TagName);
               // The item name is the file name without directory or extension, so a file named
               // Mix.bin gives the item name Mix.
               string itemName = Path.GetFileNameWithoutExtension(file);
               // CheckContext builds the item from the client tag, the client subdirectory and the
               // item name. If the result implements IPerformsFileSystemOperations, it then loads
               // its content relative to DataPath; otherwise it is added as returned.
               BinaryProjectItemData data = CheckContext(client.Details.TagName, clientDir, itemName);
               (data as IPerformsFileSystemOperations)?.LoadFromFileSystem(DataPath);
               OutputData.Add(data);
            }
         }
         else
         {
            // Finding no files is fatal only for a client for which ClientIsMainASOrFP is true.
            // For any other client the message is logged and reading moves on to the next client,
            // and a RemoteControl client also gets a status bar message.
            if ( client.Details.ClientIsMainASOrFP() )
            {
               urlInstance.TraceEvent(TraceEventType.Error, 0,
                                    "GetDataFileListForClient did not find any loadable data for client {0} in show {1}",
                                    client.Details.TagName, Metadata.Name);
               UserErrorMessage = $"No data found for {client.Details.TagName} during a showfile load command.";
               throw new InvalidOperationException("Missing data for local client " + client.Details.TagName);
            }

            string message = $"No data found for {client.Details.MachineName}:{client.Details.TagName} during load command.";

            if ( client.Details.Type == ComponentType.RemoteControl )
               StatusBar.SendMessage(new StatusMsgEventArgs(message, MsgAssignerArgs.StatusMessageDuration.Medium));

            urlInstance.TraceEvent(TraceEventType.Information, 0, message);
         }
      }

      private List<string> GetDataFileListForClient(string clientDir)
      {
         string fullPath = Path.Combine(DataPath, clientDir);
         return QuoteDisk(fullPath);
      }

      protected List<string> QuoteDisk(string directory)
      {
         // Only files directly in the directory are listed, not those in subdirectories, and a
         // missing directory yields an empty list rather than an exception.
         if ( Directory.Exists(directory) )
            return Directory.EnumerateFiles(directory).ToList();
         return new List<string>();
      }
   }
}
