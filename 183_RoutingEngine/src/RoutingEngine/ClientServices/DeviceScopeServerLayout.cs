/*
 * MEF export of FileListServerLayout whose importing constructor receives every
 * LineProviderServerLayout part and builds a PerSessionManagedService from each provider's
 * EnablePane and LoadPage.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Routing.Remote;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkServiceManagerLib;

namespace RoutingEngine.ClientServices
{
    [Export(typeof (FileListServerLayout))]
    internal sealed class DeviceScopeServerLayout : StubInfoServerLayout, FileListServerLayout
    {
        [ImportingConstructor]
        private DeviceScopeServerLayout([ImportMany] IEnumerable<LineProviderServerLayout> nextPropStore)
        {
            foreach (var syncObjectCache in nextPropStore)
            {
                new PerSessionManagedService(syncObjectCache.EnablePane, syncObjectCache.LoadPage);
            }
        }
    }
}
