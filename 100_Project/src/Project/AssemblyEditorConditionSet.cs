/*
 * Base for elements that load data into a set of proxy clients. The constructor builds one
 * version-check element per client and one pre-clear element. A subclass must assign DataLoadWork
 * and run it before calling InsertDirectory, because InsertDirectory copies
 * DataLoadWork.OutputData into the input of every check and load element. InsertDirectory runs the
 * checks, clears the clients, reorders them, and builds and runs one NetworkLayoutConditionSet per
 * client. It then records a load modification and marks each client as in sync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

namespace Project
{
    abstract class AssemblyEditorConditionSet : WorkElement
    {
        /// <summary>
        /// One EmulatorScopeConditionSet per client, in the order of the list passed to the
        /// constructor.
        /// </summary>
        private readonly List<WorkElement> m_oVersionCheckWork = new List<WorkElement>();
        /// <summary>
        /// Filled by InsertDirectory with one load element per client, after the clients have been
        /// reordered.
        /// </summary>
        private readonly List<WorkElement> m_oLoadWork = new List<WorkElement>();
        private readonly WorkElement m_oPreClearWork;
        private readonly SolutionDictionaryConditionSet m_oLoadSource;
        private WorkElement m_oDataLoadWork;
        private List<ProxyClient> m_oProxyClientsForLoad;

        protected AssemblyEditorConditionSet(int i_iWorkId, string i_sDescription, List<ProxyClient> i_oClients, 
            SolutionDictionaryConditionSet i_oLoadSource)
            : base(i_iWorkId, i_sDescription)
        {
            // The client list is iterated right away, so it must not be null.
            ProxyClientsForLoad = i_oClients;
            m_oLoadSource = i_oLoadSource;

            foreach(ProxyClient oClient in ProxyClientsForLoad)
            {
                m_oVersionCheckWork.Add(new EmulatorScopeConditionSet(this,
                    "Check data version for " + oClient.Details.TagName, oClient, GetItemResolver(oClient)));
            }

            m_oPreClearWork = new ClearClientsWorkElement(this, "Pre-clear all clients prior to load", 
                    ProxyClientsForLoad, ClearWaitBehaviour.DontWaitForAsyncTasks, ClearDataBehaviour.ClearClientDataOnly);
        }

        /// <summary>
        /// Picks the item resolver for a client from the load source. wrapperAvailable gives an
        /// AssemblyHelperConditionSet; any other source gives a PackageServiceConditionSet.
        /// </summary>
        private OptionsListConditionSet GetItemResolver(ProxyClient i_oClient)
        {
            if(m_oLoadSource == SolutionDictionaryConditionSet.wrapperAvailable)
            {
                return new AssemblyHelperConditionSet(i_oClient.Details); 
            }
            return new PackageServiceConditionSet(i_oClient.Details);
        }

        protected WorkElement DataLoadWork
        {
            get { return m_oDataLoadWork; }
            set { m_oDataLoadWork = value; }
        }

        protected List<ProxyClient> ProxyClientsForLoad
        {
            get { return m_oProxyClientsForLoad; }
            set { m_oProxyClientsForLoad = value; }
        }

        protected void InsertDirectory()
        {
            // DataLoadWork must already be set and run at this point, or this throws or passes
            // empty input.
            m_oVersionCheckWork.ForEach(AddDataLoadOutput);            
            m_oVersionCheckWork.ForEach(k => k.Run());
            // Only the client data is cleared here, without waiting for async tasks.
            m_oPreClearWork.Run();

            // The sorted list replaces ProxyClientsForLoad. Load order and the logged client names
            // therefore follow the sorted order.
            ProxyClientsForLoad = ProxyClientsForLoad.OrderByAudioServersFirst();
            foreach(ProxyClient oClient in ProxyClientsForLoad)
            {
                var oWorkElement = new NetworkLayoutConditionSet(this, "Load proxy client " + oClient.Details, 
                    oClient, GetItemResolver(oClient));
                oWorkElement.InputData.AddRange(DataLoadWork.OutputData);
                m_oLoadWork.Add(oWorkElement);
            }
            // All load elements are created first and then run one after another in the sorted
            // order.
            m_oLoadWork.ForEach(k => k.Run());

            var oModificationData = new ClientModificationLogData
            {
                ModificationType = Modification.Load, 
                DataModificationTime = DateTime.Now, 
                ModifiedClientNames = ProxyClientsForLoad.Select(
                    k => k.Details.TagName).ToList()
            };
            FeedbackData.Add(oModificationData);

            // This is reached only if every step above returned without throwing.
            ProxyClientsForLoad.ForEach(k => k.InSyncWithLoadedData = true);
        }

        private void AddDataLoadOutput(WorkElement i_oWorkElement)
        {
            i_oWorkElement.InputData.AddRange(DataLoadWork.OutputData);
        }
    }
}
