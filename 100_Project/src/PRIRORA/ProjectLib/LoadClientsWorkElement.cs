/*
 * Base for loading saved data onto a list of proxy clients. The constructor builds one
 * data-version check per client and one element that pre-clears all of them, and picks each
 * client's data selector from the load source. ShowForm needs DataLoadWork to be set and already
 * run, because its OutputData feeds every check and every per-client load. It then runs the
 * checks, clears the clients, puts audio servers first, loads each client, records a Load log
 * entry in FeedbackData and marks every client as in sync.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.StatusBarLib;

namespace PRIRORA.ProjectLib
{
    internal abstract class LoadClientsWorkElement : WorkElement
    {
        /// <summary>
        /// Filled in the constructor with one element per client, so an empty client list gives no
        /// checks.
        /// </summary>
        private readonly List<WorkElement> checkVersionElements = new List<WorkElement>();
		/// <summary>
		/// Filled by ShowForm, one load element per client in the reordered list.
		/// </summary>
		private readonly List<WorkElement> loadElements = new List<WorkElement>();
		
        private readonly WorkElement clearClientsElement;
        private readonly RegistryConverterDriveConverter loadSource;
        private WorkElement dataLoadWork;
        private List<ProxyClient> proxyClientsForLoad;

        protected LoadClientsWorkElement(int id, string description, List<ProxyClient> clients, RegistryConverterDriveConverter source)
			: base(id, description)
        {
            ProxyClientsForLoad = clients;
            loadSource = source;

            foreach (ProxyClient client in ProxyClientsForLoad)
            {
                checkVersionElements.Add(new CheckDataVersionWorkElement(this, "Check data version for " + client.Details.TagName, client, CreateDataSelector(client)));
            }

            clearClientsElement = new ClearClientsWorkElement(this, "Pre-clear all clients prior to load",
				ProxyClientsForLoad, ClearWaitBehaviour.DontWaitForAsyncTasks, ClearDataBehaviour.ClearClientDataOnly);
        }

        /// <summary>
        /// Any source other than Full, not just one other value, gives the AssistantService
        /// selector.
        /// </summary>
        private CommandOptionsDriveConverter CreateDataSelector(ProxyClient client)
        {
            // Comparison against Full picks the selector that
            // matches how the data was saved.
            if (loadSource == RegistryConverterDriveConverter.Full)
            {
                return new AssistantSiteDriveConverter(client.Details);
            }

            return new AssistantServiceDriveConverter(client.Details);
        }

        protected WorkElement DataLoadWork
        {
            get { return dataLoadWork; }
            set { dataLoadWork = value; }
        }

        protected List<ProxyClient> ProxyClientsForLoad
        {
            get { return proxyClientsForLoad; }
            set { proxyClientsForLoad = value; }
        }

        protected void ShowForm()
        {
            // DataLoadWork must be assigned before this call; if it is null, reading its
            // OutputData throws.
            checkVersionElements.ForEach(AddLoadedData);

            // Every version check runs before the clear, so the clients are cleared only after all
            // checks have been run.
            checkVersionElements.ForEach(element => element.Run());

            clearClientsElement.Run();

            // The reordered list replaces the stored one, so the load elements and the logged
            // client names follow this order.
            ProxyClientsForLoad = ProxyClientsForLoad.OrderByAudioServersFirst();

            foreach (ProxyClient client in ProxyClientsForLoad)
            {
                LoadProxyClientWorkElement generateLoadRequestsWorkElement = new LoadProxyClientWorkElement(this, "Load proxy client " + client.Details, client, CreateDataSelector(client));
                // Each client gets all of DataLoadWork's output, not just its own items; the
                // selector inside the load element picks what applies.
                generateLoadRequestsWorkElement.InputData.AddRange(DataLoadWork.OutputData);
                loadElements.Add(generateLoadRequestsWorkElement);
            }

            loadElements.ForEach(element => element.Run());

            ClientModificationLogData logData = new ClientModificationLogData
                                                    {
                                                        ModificationType = Modification.Load,
                                                        DataModificationTime = DateTime.Now,
                                                        ModifiedClientNames = ProxyClientsForLoad.Select(client => client.Details.TagName).ToList()
                                                    };

            // Each client is flagged as in sync only after this entry is added.
            FeedbackData.Add(logData);

            // .. and we are done.
            ProxyClientsForLoad.ForEach(client => client.InSyncWithLoadedData = true);
        }

        private void AddLoadedData(WorkElement element)
        {
            element.InputData.AddRange(DataLoadWork.OutputData);
        }
    }
}
