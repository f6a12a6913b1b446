using System.Collections.Generic;
using System.Linq;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.ConsoleRouting;
using PRIRORA.ConsoleRouting.RemoteClientSupport;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

// ReSharper disable once CheckNamespace
namespace AudioServer
{
    /// <summary>
    /// Represents a processing block that supports routed domain names
    /// </summary>
    internal sealed class SolutionType : ProcessingBlock, RoutedDomainNamesServer.IContext
    {
        private readonly RoutedDomainNamesServer routedDomainNamesServer;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="regularity">the regularity (master or slave) for this block</param>
        /// <param name="instance">Block instance number.</param>
        /// <param name="dspSourcePoints">Collection of routable dsp source points</param>
        /// <param name="externalSourcePoints">Collection of routable external source points</param>
        /// <param name="additionalSourcePoints">Optional further collection of routable points</param>
        public SolutionType(AssignerRegularity regularity, int instance, IEnumerable<NamedRoutePoint> dspSourcePoints,
            IEnumerable<NamedRoutePoint> externalSourcePoints, IEnumerable<NamedRoutePoint> additionalSourcePoints = null) : base(regularity,
            instance, AutoSection.InputRoute, 0)
        {
            // Group awareness is set up before the server is created, so Slaves can list slave
            // blocks.
            AddGroupAwareFunction();
            routedDomainNamesServer = new RoutedDomainNamesServer(this, dspSourcePoints, externalSourcePoints, additionalSourcePoints);
        }

        /// <summary>
        /// Gets the collection of RoutedDomainNamesServers for all the slave blocks (assuming this is running on the master)
        /// </summary>
        public IEnumerable<RoutedDomainNamesServer> Slaves =>
            GroupingAwareFunction.GetSlaveBlocks().Cast<SolutionType>().Select(block => block.BatchBuildSolution)
                .ToArray();

        /// <summary>
        /// index is ignored and 0 is always used, so every index gives the same id for a name.
        /// </summary>
        public FunctionId BuildFunctionId(string functionName, int index) =>
            new FunctionId(functionName, base.Regularity, Regular, 0);

        #region RoutedDomainNamesServer.IContext Implementation

        /// <summary>
        /// Gets the domain names server on this processing block
        /// </summary>
        public RoutedDomainNamesServer BatchBuildSolution => routedDomainNamesServer;

        #endregion
    }
}
