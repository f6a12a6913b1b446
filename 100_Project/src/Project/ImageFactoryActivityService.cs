using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.ProjectLib;

namespace Project
{
	#region ImageFactoryActivityService

    /// <summary>
    /// Canonical loader of modules and contexts for a set of clients
    /// </summary>
    /// <remarks>
    /// Runs ClientInfoActivityService for all clients first to check their data version, pre-clears all clients,
    /// then runs ActivityStreamActivityService per client to load the data read from the showfile on disk.
    /// </remarks>
    internal abstract class ImageFactoryActivityService : WorkElement
    {
        /// <summary>
        /// Pre clearer issued after all individual clients have been checked.
        /// </summary>
        private readonly WorkElement preClearWork;
        
        /// <summary>
        /// Option selecting which device provider is used for each client.
        /// </summary>
        private readonly XmlFileOptionsActivityService loadOption;

        /// <summary>
        /// Activity whose output data is fed to the per-client activities.
        /// </summary>
        private WorkElement dataLoadWork;

        /// <summary>
        /// Clients enumerated on project. 
        /// </summary>
		private List<ProxyClient> proxyClientsForLoad;

        /// <summary>
        /// Data version checks, one per client.
        /// </summary>
        private readonly List<WorkElement> versionCheckWork = new List<WorkElement>();

		/// <summary>
		/// Sub-activity issued actual LOAD processing
		/// </summary>
	    private readonly List<WorkElement> loadWork = new List<WorkElement>();

        /// <summary>
        /// Concrete parent of the client load work elements.
        /// </summary>
        protected ImageFactoryActivityService(int id, string itemName, List<ProxyClient> proxyClients, XmlFileOptionsActivityService option)
			: base(id,itemName)
        {
			ProxyClientsForLoad = proxyClients;
			loadOption = option;

            // Check the model version for each client
            foreach (var p in ProxyClientsForLoad)
            {
                // One version check per client is built up front; each gets its own device
                // provider.
                versionCheckWork.Add(new ClientInfoActivityService(this,"Check data version for " + p.Details.TagName,p,CreateDeviceProvider(p)));
            }

            // Clears client data only and does not wait for async tasks, so it runs after all
            // version checks succeed.
            preClearWork = new ClearClientsWorkElement(this, "Pre-clear all clients prior to load", ProxyClientsForLoad, ClearWaitBehaviour.DontWaitForAsyncTasks, ClearDataBehaviour.ClearClientDataOnly);
		}

        private DirectoryTableActivityService CreateDeviceProvider(ProxyClient client)
        {
            // Reference comparison with the container instance picks node settings; any other
            // option uses the device provider.
            return (loadOption == XmlFileOptionsActivityService.containerInstance)
                        ? (DirectoryTableActivityService)new NodeSettingsActivityService(client.Details)
                        : new DeviceProviderActivityService(client.Details);
        }

        /// <summary>
        /// Subclasses: activity whose output data is fed to each client activity.
        /// </summary>
		protected WorkElement DataLoadWork
		{
            get { return dataLoadWork; }
            set { dataLoadWork = value;}
        }
		
        /// <summary>
        /// Data-member for client data used in subclasses.
        /// </summary>
        protected List<ProxyClient> ProxyClientsForLoad
        {
            get { return proxyClientsForLoad; }
		    set { proxyClientsForLoad = value;}
        }

        /// <summary>
        /// Issue activity for each individual proxy for its data version check and its data load
        /// </summary>
        protected void AddXmlFile()
        {
            // DataLoadWork must be set by the subclass before this runs, since its output is
            // copied into every check.
            versionCheckWork.ForEach(AddLoadedData);
			versionCheckWork.ForEach(work=>work.Run());

			// Runs only after every version check has run, so no client is cleared if a check
			// throws.
			preClearWork.Run();
			// Audio servers are loaded before the other clients.
			ProxyClientsForLoad = ProxyClientsForLoad.OrderByAudioServersFirst();

			foreach (var p in ProxyClientsForLoad)
			{
				var loadClientWork = new ActivityStreamActivityService(this,"Load proxy client "+ p.Details,p,CreateDeviceProvider(p));
				// Each client work receives the full output of the data load and filters what
				// belongs to it.
				loadClientWork.InputData.AddRange(DataLoadWork.OutputData);
				loadWork.Add(loadClientWork);
            }

			// All load work is built before any runs, and runs in the ordered client sequence.
			loadWork.ForEach(work => work.Run());

			ClientModificationLogData e = new ClientModificationLogData
			{
			    ModificationType = Modification.Load,
			    DataModificationTime = DateTime.Now,
			    ModifiedClientNames = ProxyClientsForLoad.Select(p => p.Details.TagName).ToList()
			};
			FeedbackData.Add(e);

			// Marked in sync only after every client load has run without throwing.
			ProxyClientsForLoad.ForEach(p => p.InSyncWithLoadedData = true);
        }

        private void AddLoadedData(WorkElement work)
        {
            work.InputData.AddRange(DataLoadWork.OutputData);
        }
	}
    #endregion
}
