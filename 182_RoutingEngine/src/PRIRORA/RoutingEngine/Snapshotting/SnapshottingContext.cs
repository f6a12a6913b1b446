/*
 * Shared MEF part giving the snapshotting classes one router, injected by MEF, and the host
 * resolver singleton, which is captured once when this part is created.
 */
using System.ComponentModel.Composition;
using PRIRORA.SolraLor.Snapshotting;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine.Snapshotting
{

    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class SnapshottingContext
    {
        [ImportingConstructor]
        private SnapshottingContext(Router router)
        {
            _router = router;
            _hostsResolver = Singleton<HostsResolver>.Instance;
        }

        public HostsResolver HostsResolver => _hostsResolver;

        public Router Router => _router;

        private readonly HostsResolver _hostsResolver;
        private readonly Router _router;
    }

}
