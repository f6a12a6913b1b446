/*
 * A processing block that supplies the context for a RoutedDomainNamesServer built from two
 * route-point lists and an optional third list. It adds a grouping-aware function so that the
 * servers of its slave blocks can be reached through Slaves.
 */
using System.Collections.Generic;
using System.Linq;

using JetBrains.Annotations;

using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.ConsoleRouting;
using PRIRORA.ConsoleRouting.RemoteClientSupport;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal sealed class PageStack
        : ProcessingBlock, RoutedDomainNamesServer.IContext
    {

        /// <summary>
        /// thirdRoutePoints may be null and is passed to the server unchanged.
        /// </summary>
        public PageStack(AssignerRegularity regularity, int regular, [NotNull][ItemNotNull] IEnumerable<NamedRoutePoint> firstRoutePoints,
                         [NotNull][ItemNotNull] IEnumerable<NamedRoutePoint> secondRoutePoints, [CanBeNull][ItemNotNull] IEnumerable<NamedRoutePoint> thirdRoutePoints = null)
            : base(regularity, regular, AutoSection.NotSet,
                   0,
                   false,
                   false
                  )
        {
            // Add an FftSectionGroupingAwareFunction so that the BlockView will implement
            // IProcessingBlockGroupingAware.
            AddGroupAwareFunction();

            routedDomainNamesServer = new RoutedDomainNamesServer(this, firstRoutePoints, secondRoutePoints, thirdRoutePoints);
        }

        #region IContext Members

        [NotNull, ItemNotNull]
        public IEnumerable<RoutedDomainNamesServer> Slaves
        {
            // Cast throws if any slave block is not a PageStack. The result is a snapshot array of
            // the slaves' servers.
            get { return GroupingAwareFunction.GetSlaveBlocks().Cast<PageStack>().Select(p => p.BatchBuildToolbar).ToArray(); }
        }

        /// <summary>
        /// The index argument is ignored, so every index yields the same id, with instance 0.
        /// </summary>
        public FunctionId BuildFunctionId(string functionName, int index)
        {
            return new FunctionId(functionName, Regularity, Regular, 0);
        }

        public RoutedDomainNamesServer BatchBuildToolbar
        {
            get
            {
                return routedDomainNamesServer;
            }
        }


        #endregion

        private readonly RoutedDomainNamesServer routedDomainNamesServer;
    }
}
