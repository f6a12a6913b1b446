/*
 * Abstract base that loads prepared data into a set of proxy clients. The constructor creates one
 * version check step per client and one step that pre-clears all of them; a derived class must set
 * DataLoadWork before calling ToggleDevice. ToggleDevice feeds DataLoadWork's output into each
 * version check and runs them, then clears the clients. It then builds and runs one load step per
 * client with the same output, logs the loaded client names and marks every client as in sync.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.ProjectLib;
using System;

namespace Project
{
    internal abstract class MemoryInfoGroupAttribute : WorkElement
    {
        private readonly WorkElement preClearWork;
        private readonly ServerDesignerGroupAttribute loadSource;
        private WorkElement dataLoadWork;
        private List<ProxyClient> proxyClientsForLoad;
        private readonly List<WorkElement> versionCheckWork = new List<WorkElement>();
        private readonly List<WorkElement> clientLoadWork = new List<WorkElement>();

        protected MemoryInfoGroupAttribute( int workId, string description,
            List<ProxyClient> proxyClients, ServerDesignerGroupAttribute source)
            : base(workId, description, null)
        {
            ProxyClientsForLoad = proxyClients;
            // loadSource is assigned before the loop below because CreateItemSelector reads it to
            // pick each client's selector.
            loadSource = source;
            foreach (ProxyClient client in ProxyClientsForLoad)
            {
                versionCheckWork.Add(new NodeConverterGroupAttribute(this, "Check data version for "+client.Details.TagName, client, CreateItemSelector(client)));
            }
            preClearWork = new ClearClientsWorkElement(this, "Pre-clear all clients prior to load", ProxyClientsForLoad,
                ClearWaitBehaviour.DontWaitForAsyncTasks, ClearDataBehaviour.ClearClientDataOnly);
        }

        private IconFactoryGroupAttribute CreateItemSelector(ProxyClient client)
        {
            // A source equal to generatorList gets a PageConverterGroupAttribute selector; any
            // other source gets a DeviceTreeGroupAttribute.
            if (loadSource == ServerDesignerGroupAttribute.generatorList)
            {
                return new PageConverterGroupAttribute(client.Details);
            }
            else
            {
                return new DeviceTreeGroupAttribute(client.Details);
            }
        }

        protected WorkElement DataLoadWork
        {
            get => dataLoadWork;
            set => dataLoadWork = value;
        }

        protected List<ProxyClient> ProxyClientsForLoad
        {
            get => proxyClientsForLoad;
            set => proxyClientsForLoad = value;
        }
        protected void ToggleDevice()
        {
            versionCheckWork.ForEach(AddDataLoadOutput);
            versionCheckWork.ForEach(work => work.Run());
            preClearWork.Run();
            // The list is reordered before the load steps are made, so they run in that order and
            // the log below lists names in it too.
            ProxyClientsForLoad = ProxyClientsForLoad.OrderByAudioServersFirst();            
            foreach (ProxyClient client in ProxyClientsForLoad)
            {
                DeploymentStreamGroupAttribute loadWork = new DeploymentStreamGroupAttribute(this, "Load proxy client "+client.Details, client, CreateItemSelector(client));
                loadWork.InputData.AddRange(DataLoadWork.OutputData);
                clientLoadWork.Add(loadWork);
            }

            clientLoadWork.ForEach(work => work.Run());
            var logData = new ClientModificationLogData
            {
                ModificationType = Modification.Load,
                DataModificationTime = DateTime.Now,
                ModifiedClientNames = ProxyClientsForLoad.Select(client => client.Details.TagName).ToList()
            };
            FeedbackData.Add(logData);
            // Clients are flagged only after all load steps have returned without throwing.
            ProxyClientsForLoad.ForEach(client => client.InSyncWithLoadedData = true);
        }


        private void AddDataLoadOutput(WorkElement work)
        {
            work.InputData.AddRange(DataLoadWork.OutputData);
        }

    }
}
