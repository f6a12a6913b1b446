using System.Collections.Generic;
using PRIRORA.UtilsLib;

namespace PRIRORA.ProjectLib
{
    /// <summary>
    /// Clears the project items of a set of clients, one child clear per client, run in the order
    /// the clients were added. With ClearClientAndFsData the project temp folder, which holds the
    /// clients' file data of the current project, is emptied after the clients are cleared.
    /// </summary>
    public class ClearClientsWorkElement : WorkElement
    {
        private readonly ClearWaitBehaviour waitBehaviour;
        private readonly ClearDataBehaviour dataBehaviour;

        public ClearClientsWorkElement(int jobId, string description, ClearWaitBehaviour waitBehaviour, ClearDataBehaviour dataBehaviour)
            : base(jobId, description)
        {
            this.waitBehaviour = waitBehaviour;
            this.dataBehaviour = dataBehaviour;
        }

        public ClearClientsWorkElement(int jobId, string description, List<ProxyClient> proxyClients, ClearWaitBehaviour waitBehaviour, ClearDataBehaviour dataBehaviour)
            : this(jobId, description, waitBehaviour, dataBehaviour)
        {
            AddClients(proxyClients);
        }

        public ClearClientsWorkElement(WorkElement parent, string description, List<ProxyClient> proxyClients, ClearWaitBehaviour waitBehaviour, ClearDataBehaviour dataBehaviour)
            : base(parent, description)
        {
            this.waitBehaviour = waitBehaviour;
            this.dataBehaviour = dataBehaviour;
            AddClients(proxyClients);
        }

        /// <summary>
        /// Each client's clear registers itself with this element as a child.
        /// </summary>
        protected void AddClients(IEnumerable<ProxyClient> proxyClients)
        {
            foreach (ProxyClient client in proxyClients)
            {
                new ClearProxyClientWorkElement(this, "Clear " + client.Details.TagName, client, waitBehaviour);
            }
        }

        protected override void DoTheWork()
        {
            foreach (WorkElement child in ChildList)
            {
                child.Run();
            }

            if (dataBehaviour == ClearDataBehaviour.ClearClientAndFsData)
            {
                Server.CleanTempDir(SystemFilePaths.ProjectTempDir);
            }
        }
    }
}
