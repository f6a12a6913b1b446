/*
 * Builds the project metadata for a save. It merges the caller's client list with the clients the
 * server currently reports and with those in any metadata already in the project temp directory.
 * It then wraps the resulting ProjectMetadata, and a legacy ProjectInfo for the same path, as both
 * output and feedback. DoTheWork merges before building so that the metadata receives the complete
 * client list.
 */
using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.RalneRen.SettingsViewer;
using PRIRORA.UtilsLib;
using ProjectLib = PRIRORA.ProjectLib;

namespace Project
{
   internal class CommandDesignerMemoryResolver : WorkElement
   {
      private readonly string savePath;
      private List<ProxyClientDetails> clientsToSave;
      private ProjectMetadata createdMetadata;

      public CommandDesignerMemoryResolver(WorkElement parent, string description, string path, List<ProxyClientDetails> clients)
         : base(parent, description)
      {
         savePath = path;
         // The list is kept by reference, so AddCurrentClients adds its entries to the caller's
         // own list.
         ClientsToSave = clients;
      }

      public List<ProxyClientDetails> ClientsToSave
      {
         get
         {
            return clientsToSave;
         }
         private set
         {
            clientsToSave = value;
         }
      }
      public ProjectMetadata CreatedMetadata
      {
         get
         {
            return createdMetadata;
         }
         private set
         {
            createdMetadata = value;
         }
      }

      protected override void DoTheWork()
      {
         AddCurrentClients();
         CreateMetadata(savePath);
      }

      private void CreateMetadata(string path)
      {
         Model model = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
         SampleRate sampleRate = SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetValue();

         CreatedMetadata = new ProjectMetadata(model, sampleRate)
         {
            MajorVersion = 5,
            MinorVersion = 0,
            FullPathOnDisk = path,
            SavedClients = ClientsToSave,
            LastSavedTime = DateTime.Now,
            SystemSoftwareVersionsStr = Singleton<ProjectLib.Project>.Instance.SoftwareVersion
         };

         XmlMetadataWrapper xmlWrapper = new XmlMetadataWrapper { Metadata = CreatedMetadata };
         LegacyProjectMetadataWrapper legacyWrapper = new LegacyProjectMetadataWrapper { Metadata = new ProjectInfo(path) };

         OutputData.Add(xmlWrapper);
         OutputData.Add(legacyWrapper);
         FeedbackData.Add(xmlWrapper);
         FeedbackData.Add(legacyWrapper);
      }

      private void AddCurrentClients()
      {
         // Clients are matched by TagName and the first entry wins, in this order: caller entries,
         // then server entries, then temp-directory entries. For example, caller X, server X and
         // Y, and temp Y and Z give X from the caller, Y from the server and Z from the temp
         // metadata.
         foreach ( ProxyClientDetails current in Singleton<ProjectLib.Project>.Instance.Server.State.GetCurClientMetadata() )
         {
            if ( !ClientsToSave.Exists(existing => existing.TagName == current.TagName) )
            {
               ClientsToSave.Add(current);
            }
         }

         // The temp directory is read only when it holds metadata, so a temp directory without
         // metadata adds nothing.
         if ( MetadataUtils.AnyMetadataExistsInDir(SystemFilePaths.ProjectTempDir) )
         {
            foreach ( ProxyClientDetails saved in MetadataUtils.LoadMetadataFromDir(SystemFilePaths.ProjectTempDir).SavedClients )
            {
               if ( !ClientsToSave.Exists(existing => existing.TagName == saved.TagName) )
               {
                  ClientsToSave.Add(saved);
               }
            }
         }
      }
   }
}
