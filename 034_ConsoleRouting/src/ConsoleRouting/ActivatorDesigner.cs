/*
 * A composition part that finds the local host domain from the imported network manager's local ID
 * on construction, and exposes the layout that the imported router layout's LoadPage returns for
 * that host.
 */
using System.ComponentModel.Composition;
using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;

namespace ConsoleRouting
{
    [Export] // Shared implied
    internal sealed class ActivatorDesigner
    {
        private readonly PathSiteServerLayout m_storeProp;

        [ImportingConstructor]
        private ActivatorDesigner([Import] NetManager network, [Import] PathSiteServerLayout.DriveStackServerLayout routerLayout)
        {
            var host = network.Domains.GetDomain(new Address(network.LocalID)) as Host;
            m_storeProp = routerLayout.LoadPage(host);
        }

        public PathSiteServerLayout LoadPage { get { return m_storeProp; } }
    }
}
