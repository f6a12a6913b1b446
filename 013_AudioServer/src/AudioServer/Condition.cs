/*
 * A processing block that exposes a RoutedOfflineStatusServer built from the given route points,
 * for use in master/slave grouping. The server receives this block as its context and can call
 * back for function ids and for the servers of the slave blocks. Slaves are found through the
 * grouping-aware function that the constructor adds, so AddGroupAwareFunction must run before the
 * server needs them.
 */
using System.Collections.Generic;
using System.Linq;

using JetBrains.Annotations;

using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.ConsoleIO;
using PRIRORA.ConsoleRouting;
using PRIRORA.ConsoleRouting.RemoteClientSupport;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    internal sealed class Condition
        : ProcessingBlock, RoutedOfflineStatusServer.IRoutedOfflineStatusProcessingBlock
    {

        public Condition(AssignerRegularity regularity, int regular, [NotNull] [ItemNotNull] IEnumerable<NamedRoutePoint> routePoints)
            : base(regularity, regular, AutoSection.NotSet,
                   0,
                   false,
                   false
                  )
        {
            // A null route-point sequence is only asserted here. It is still passed on to the
            // server constructor.
            PriroraAssert.Assert(null != routePoints);

            // Add an FftSectionGroupingAwareFunction so that the BlockView will implement
            // IProcessingBlockGroupingAware.
            AddGroupAwareFunction();

            routedOfflineStatusServer = new RoutedOfflineStatusServer(this, routePoints);
        }

        [NotNull, ItemNotNull]
        public IEnumerable<RoutedOfflineStatusServer> Slaves
        {
            get
            {
                // Cast throws InvalidCastException if any slave block is not a Condition. ToArray
                // returns a snapshot, so later changes to the grouping are not reflected in it.
                return GroupingAwareFunction.GetSlaveBlocks().Cast<Condition>().Select(p => p.ToggleSymbol).ToArray();
            }
        }

        #region IRoutedOfflineStatusProcessingBlock Members

        public FunctionId BuildFunctionId(string functionName)
        {
            // The instance part of the id is always 0, so each function name yields one id per
            // regularity and regular.
            return new FunctionId(functionName, Regularity, Regular, 0);
        }


        [NotNull]
        public RoutedOfflineStatusServer ToggleSymbol
        {
            get
            {
                PriroraAssert.Assert(null != routedOfflineStatusServer, "m_routedOfflineStatusServer is null");
                return routedOfflineStatusServer;
            }
        }

        #endregion

        [NotNull]
        public string DebugMessage()
        {
            return string.Format("Regular: {0}, Regularity: {1}", Regular, Regularity);
        }

        private readonly RoutedOfflineStatusServer routedOfflineStatusServer;
    }
}
