/*
 * Base for loading saved data into a set of proxy clients. The constructor prepares one
 * data-version check per client and one pre-clear element. BuildComponent feeds the output of
 * DataLoadWork to each check, runs the checks and clears the clients. It then creates, feeds and
 * runs one load element per client in the reordered list, and finally logs the load and marks
 * every client as in sync. A subclass must set DataLoadWork, with its output already produced,
 * before calling BuildComponent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using ProjectLib = PRIRORA.ProjectLib;

namespace Project
{
   internal abstract class IconSettingsMemoryResolver : ProjectLib.WorkElement
   {
      private readonly WorkElement preClearWork;
      private readonly PackageEventArgsMemoryResolver loadMode;
      private WorkElement dataLoadWork;
      private List<ProxyClient> proxyClientsForLoad;

      private readonly List<WorkElement> versionCheckWork = new List<WorkElement>();
      private readonly List<WorkElement> clientLoadWork = new List<WorkElement>();

      protected IconSettingsMemoryResolver(int id, string description,
                                           List<ProxyClient> clients,
                                           PackageEventArgsMemoryResolver mode)
         : base(id, description)
      {
         ProxyClientsForLoad = clients;
         // loadMode is assigned before the loop because CreateDataHandler reads it for each check
         // element.
         loadMode = mode;

         foreach ( ProxyClient client in ProxyClientsForLoad )
         {
            versionCheckWork.Add(new BookmarkScopeMemoryResolver(this, "Check data version for " + client.Details.TagName, client,
                                                 CreateDataHandler(client)));
         }

         preClearWork = new ClearClientsWorkElement(this, "Pre-clear all clients prior to load",
                                             ProxyClientsForLoad, ClearWaitBehaviour.DontWaitForAsyncTasks,
                                             ClearDataBehaviour.ClearClientDataOnly);
      }

      /// <summary>
      /// urlInstance selects ActionLayoutMemoryResolver and any other mode selects
      /// DomainLayoutMemoryResolver. Each call returns a fresh handler, so a client's check element
      /// and load element never share one.
      /// </summary>
      private DockingPaneFactoryMemoryResolver CreateDataHandler(ProxyClient client)
      {
         if ( loadMode == PackageEventArgsMemoryResolver.urlInstance )
            return new ActionLayoutMemoryResolver(client.Details);
         return new DomainLayoutMemoryResolver(client.Details);
      }

      protected WorkElement DataLoadWork
      {
         get
         {
            return dataLoadWork;
         }
         set
         {
            dataLoadWork = value;
         }
      }
      protected List<ProxyClient> ProxyClientsForLoad
      {
         get
         {
            return proxyClientsForLoad;
         }
         set
         {
            proxyClientsForLoad = value;
         }
      }

      protected void BuildComponent()
      {
         versionCheckWork.ForEach(AddDataLoadOutput);
         versionCheckWork.ForEach(work => work.Run());
         preClearWork.Run();
         // The reordered list replaces the stored one, so both the load order and the client names
         // in the log follow it.
         ProxyClientsForLoad = ProxyClientsForLoad.OrderByAudioServersFirst();

         foreach ( ProxyClient client in ProxyClientsForLoad )
         {
            PaneSiteMemoryResolver loadWork = new PaneSiteMemoryResolver(this, "Load proxy client " + client.Details, client, CreateDataHandler(client));
            loadWork.InputData.AddRange(DataLoadWork.OutputData);
            clientLoadWork.Add(loadWork);
         }

         clientLoadWork.ForEach(work => work.Run());
         ClientModificationLogData logData = new ClientModificationLogData
         {
             ModificationType = Modification.Load,
             DataModificationTime = DateTime.Now,
             ModifiedClientNames = ProxyClientsForLoad.Select(proxy => proxy.Details.TagName).ToList()
         };

         FeedbackData.Add(logData);
         // Clients are flagged only after all load elements have run and the log entry has been
         // added.
         ProxyClientsForLoad.ForEach(proxy => proxy.InSyncWithLoadedData = true);
      }

      private void AddDataLoadOutput(WorkElement work)
      {
         work.InputData.AddRange(DataLoadWork.OutputData);
      }

   }
}
