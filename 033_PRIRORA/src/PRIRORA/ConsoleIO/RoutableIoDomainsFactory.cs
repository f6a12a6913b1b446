#region

using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;

#endregion // Using Directives

namespace PRIRORA.ConsoleIO
{
    /// <summary>
    /// Creates IO domains from routable IO points.
    /// </summary>
    /// <typeparam name="TRoutableSource">Routable source type.</typeparam>
    /// <typeparam name="TRoutableDest">Routable destination type.</typeparam>
    public class RoutableIoDomainsFactory<TRoutableSource, TRoutableDest>
        where TRoutableSource : class, IRoutable
        where TRoutableDest : class, IRoutable
    {
        /// <summary>
        /// The slot that will contain the new IO domains.
        /// </summary>
        private readonly Slot slotDomain;

        /// <summary>
        /// Network/serial comms interface that the sources and destinations will use to communicate.
        /// </summary>
        private readonly Signals signals;

        /// <summary>
        /// The summing element count associated with each IO domain.
        /// </summary>
        private readonly uint summingCount;

        /// <summary>
        /// Mapping from IO sources to IO domains.
        /// </summary>
        private Dictionary<TRoutableSource, Io> sourcesByRoutable;

        /// <summary>
        /// Mapping from IO destinations to IO domains.
        /// </summary>
        private Dictionary<TRoutableDest, Io> destsByRoutable;

        /// <summary>
        /// Initializes a new instance of the <see cref="RoutableIoDomainsFactory{TRoutableSource,TRoutableDest}"/> class.
        /// </summary>
        /// <param name="slotDomain">The slot that will contain the new IO domains.</param>
        /// <param name="signals">Network/serial comms interface that the sources and destinations will use to communicate.</param>
        /// <param name="summingCount">The summing element count associated with each IO domain.</param>
        public RoutableIoDomainsFactory(Slot slotDomain, Signals signals, uint summingCount = 1)
        {
            // Each built Io receives these same values, so every domain shares one slot, one comms
            // interface and one summing count.
            this.slotDomain = slotDomain;
            this.signals = signals;
            this.summingCount = summingCount;
        }

        #region Public properties

        /// <summary>
        /// Gets the built sources mapping.
        /// </summary>
        /// <remarks>Will be null before <see cref="BuildSourceDomains"/> is called.</remarks>
        public Dictionary<TRoutableSource, Io> SourcesByRoutable {
            get {
                return sourcesByRoutable;
            }

            private set {
                sourcesByRoutable = value;
            }
        }

        /// <summary>
        /// Gets the built destinations mapping.
        /// </summary>
        /// <remarks>Will be null before <see cref="BuildDestDomains"/> is called.</remarks>
        public Dictionary<TRoutableDest, Io> DestsByRoutable {
            get {
                return destsByRoutable;
            }

            private set {
                destsByRoutable = value;
            }
        }

        #endregion Public properties

        #region Public methods

        /// <summary>
        /// Builds source domains for each type of IO point that the factory has been provisioned with.
        /// </summary>
        /// <param name="sources">Array of sources to build.</param>
        /// <remarks>Only call once, as subsequent builds will fail to ensure that references held by external consumers don't change.</remarks>
        /// <exception cref="System.InvalidOperationException">Sources have already been built and registered by the current instance</exception>
        /// <exception cref="System.ArgumentNullException">Thrown if <paramref name="sources"/> is <c>null</c>.</exception>
        public void BuildSourceDomains(TRoutableSource[] sources)
        {
            // The null mapping doubles as the "not built yet" flag, so a second call throws rather
            // than replacing a dictionary that consumers may already hold.
            if (SourcesByRoutable != null) {
                throw new System.InvalidOperationException("Sources have already been built and registered by the current instance");
            }

            // A null array makes the Where call throw ArgumentNullException, and then the mapping
            // stays null, so a later call can still build.
            SourcesByRoutable = BuildDomains(sources, RoutingAssignerArgs.IoStyle.Source);
        }

        /// <summary>
        /// Builds destinations domains for each type of IO point that the factory has been provisioned with.
        /// </summary>
        /// <param name="dests">Array of destinations to build.</param>
        /// <remarks>Only call once, as subsequent builds will fail to ensure that references held by external consumers don't change.</remarks>
        /// <exception cref="System.InvalidOperationException">Destinations have already been built and registered by the current instance</exception>
        /// <exception cref="System.ArgumentNullException">Thrown if <paramref name="dests"/> is <c>null</c>.</exception>
        public void BuildDestDomains(TRoutableDest[] dests)
        {
            // Same one-shot rule as sources: an existing mapping means this has already been
            // built.
            if (DestsByRoutable != null) {
                throw new System.InvalidOperationException("Destinations have already been built and registered by the current instance");
            }

            DestsByRoutable = BuildDomains(dests, RoutingAssignerArgs.IoStyle.Destination);
        }

        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Build source or destination domains for given stream of points.
        /// </summary>
        /// <typeparam name="TRoutable">The type of router port, i.e. source or destination.</typeparam>
        /// <param name="points">IO stream.</param>
        /// <param name="io">Whether to build source or destination domains.</param>
        /// <returns>Built mapping.</returns>
        private Dictionary<TRoutable, Io> BuildDomains<TRoutable>(TRoutable[] points, RoutingAssignerArgs.IoStyle io)
            where TRoutable : class, IRoutable
        {
            // Null entries are skipped. A duplicate point makes ToDictionary throw
            // ArgumentException, and an Index above 65535 is truncated by the ushort cast, for
            // example 65536 becomes 0.
            return points.Where(p => p != null)
                .Select(p => p)
                .ToDictionary(
                    p => p,
                    p => new Io(slotDomain, (ushort)p.Index, io, p.RouteName, signals, summingCount));
        }

        #endregion // Private methods
    }
}
