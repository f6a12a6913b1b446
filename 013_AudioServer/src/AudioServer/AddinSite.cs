using System.Collections.Generic;
using System.Linq;

// ReSharper disable once CheckNamespace
namespace AudioServer
{
    /// <summary>
    /// Processing block that serves the routed offline status.
    /// </summary>
    internal sealed class AddinSite : PRIRORA.AudioServer.Common.ProcessingBlockLib.ProcessingBlock,
        PRIRORA.ConsoleRouting.RemoteClientSupport.RoutedOfflineStatusServer.IRoutedOfflineStatusProcessingBlock
    {
        /// <summary>
        /// Not referenced anywhere in this class.
        /// </summary>
        private const int DefaultIndex = 0;
        private readonly PRIRORA.ConsoleRouting.RemoteClientSupport.RoutedOfflineStatusServer routedOfflineStatusServer;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="regularity">the regularity (master or slave) for this block</param>
        /// <param name="instance">Block instance number.</param>
        /// <param name="routePoints">Collection of points which are routable to.</param>
        public AddinSite(PRIRORA.NetworkTypes.AssignerRegularity regularity, int instance,
            IEnumerable<PRIRORA.ConsoleRouting.NamedRoutePoint> routePoints) : base(
            regularity, instance,
            PRIRORA.NetworkTypes.AutoSection.InputRoute,
            0)
        {
            // Checked before the server is built, because the server is given these points.
            PRIRORA.UtilsLib.PriroraAssert.Assert(routePoints != null);

            // Group awareness is set up before the server is created, so Slaves can list slave
            // blocks.
            AddGroupAwareFunction();
            routedOfflineStatusServer = new PRIRORA.ConsoleRouting.RemoteClientSupport.RoutedOfflineStatusServer(this, routePoints);
        }

        /// <summary>
        /// Only valid on a master; each slave block must be an AddinSite, otherwise Cast throws
        /// when enumerated.
        /// </summary>
        public IEnumerable<PRIRORA.ConsoleRouting.RemoteClientSupport.RoutedOfflineStatusServer> Slaves =>
            GroupingAwareFunction.GetSlaveBlocks().Cast<AddinSite>().Select(block => block.OrderReference).ToArray();

        /// <summary>
        /// The function index is always 0, so a name gives one id per regularity and Regular value.
        /// </summary>
        public PRIRORA.NetworkTypes.FunctionId BuildFunctionId(string functionName) =>
            new PRIRORA.NetworkTypes.FunctionId(functionName, base.Regularity, Regular, 0);

        /// <summary>
        /// Gets the offline status server on this processing block
        /// </summary>
        public PRIRORA.ConsoleRouting.RemoteClientSupport.RoutedOfflineStatusServer OrderReference
        {
            get
            {
                PRIRORA.UtilsLib.PriroraAssert.Assert(routedOfflineStatusServer != null, "m_routedOfflineStatusServer is null");
                return routedOfflineStatusServer;
            }
        }

        public string DebugMessage() => $"Regular: {Regular}, Regularity: {Regularity}";
    }
}
