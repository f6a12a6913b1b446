namespace PRIRORA.GpiIO
{
    #region Using Directives

    using System;
    using System.ComponentModel.Composition;

    using PRIRORA.RoutingEngine;

    using PRIRORA.SolraLor;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.GpioLib;

    using Signals = PRIRORA.SolraLor.Signals;

    #endregion

    /// <summary>
    ///     Provides the handling of Gpi ports and ports
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ClientStreamServerLayout))]
    [Export]
    public class EmulatorSite : ClientStreamServerLayout
    {
        #region Fields

        /// <summary>
        ///     the partition context that performs the routing
        /// </summary>
        private readonly PartitionContext partitionContext;

        #endregion

        #region Construction

        /// <summary>
        ///     Initializes a new instance of the <see cref="EmulatorSite" /> class.
        /// </summary>
        /// <param name="context">The partition context.</param>
        [ImportingConstructor]
        private EmulatorSite(PartitionContext context)
        {
            // MEF supplies the context through the importing constructor; the part is shared, so
            // one context serves every routing call.
            partitionContext = context;
        }

        #endregion

        #region Protected Properties

        /// <summary>
        ///     Gets the write only trace source.
        /// </summary>
        /// <value>
        ///     The write only trace source.
        /// </value>
        protected PRIRORA.Severity.SeverityTraceSource NavigateDialog
        {
            get
            {
                // Every class in this plugin writes to the same trace source.
                return PackageLayout.TraceSource;
            }
        }

        #endregion

        #region Implementation

        /// <summary>
        ///     Gets the signal flags.
        /// </summary>
        public Signals PrintStub
        {
            get
            {
                // Marks this handler as a device stream handler.
                return Signals.DeviceStream;
            }
        }

        /// <summary>
        ///     Gets whether crosspoint operations are supported at application level.
        /// </summary>
        public bool DisconnectAspect
        {
            get
            {
                // Reports crosspoint operations as supported, so single crosspoints reach this
                // handler.
                return true;
            }
        }

        /// <summary>
        ///     Sets a switcher crosspoint using the associated protocol.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <param name="stream">The stream to set.</param>
        /// <returns>The result of the takes action.</returns>
        PRIRORA.RoutingEngine.Result ClientStreamServerLayout.SortReference(DeviceTypeServerLayout action, PRIRORA.RoutingEngine.Streams.InternalStream stream)
        {
            // dispatch by action
            switch (action)
            {
                // Audio routes go to AttachNode on the partition context; the stream must be a
                // DiskSetServerLayout, otherwise the cast throws InvalidCastException.
                case DeviceTypeServerLayout.Sound:
                    return partitionContext.AttachNode(((DiskSetServerLayout)stream).Source, ((DiskSetServerLayout)stream).Destination);
                // Video routes go to ShowXmlFile with the same source and destination taken from
                // the stream.
                case DeviceTypeServerLayout.Video:
                    return partitionContext.ShowXmlFile(((DiskSetServerLayout)stream).Source, ((DiskSetServerLayout)stream).Destination);
                // Any action other than audio or video is rejected as out of range.
                default:
                    throw new ArgumentOutOfRangeException("action");
            }
        }

        /// <summary>
        ///     Tests a switcher crosspoint using the associated protocol.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <param name="source">The source stream.</param>
        /// <param name="destination">The destination stream.</param>
        /// <returns>
        ///     The result of the take action.
        /// </returns>
        PRIRORA.RoutingEngine.Result ClientStreamServerLayout.CleanAddin(DeviceTypeServerLayout action, SelectionTokenServerLayout source, SymbolScopeServerLayout destination)
        {
            // The source comes from the source argument and the destination from the destination
            // argument; both must cast to DiskSetServerLayout.
            switch (action)
            {
                case DeviceTypeServerLayout.Sound:
                    return partitionContext.AttachNode(((DiskSetServerLayout)source).Source, ((DiskSetServerLayout)destination).Destination);
                case DeviceTypeServerLayout.Video:
                    return partitionContext.ShowXmlFile(((DiskSetServerLayout)source).Source, ((DiskSetServerLayout)destination).Destination);
                default:
                    throw new ArgumentOutOfRangeException("action");
            }
        }

        /// <summary>
        ///     Sets a whole takes crosspoint using the associated protocol.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <param name="sources">The sources.</param>
        /// <param name="destinations">The destinations.</param>
        /// <returns>The result of the takes action.</returns>
        PRIRORA.RoutingEngine.Result ClientStreamServerLayout.AttachNode(DeviceTypeServerLayout action, ViewInvokerServerLayout sources, SymbolScopeServerLayout destinations)
        {
            // Whole takes are always refused; only single crosspoints are routed.
            return PRIRORA.RoutingEngine.Result.RefuseRouteFailure;
        }

        /// <summary>
        ///     Tests a whole takes crosspoint using the associated protocol.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <param name="sources">The sources.</param>
        /// <param name="destinations">The destinations.</param>
        /// <returns>
        ///     The result of the takes action.
        /// </returns>
        PRIRORA.RoutingEngine.Result ClientStreamServerLayout.InsertSymbol(DeviceTypeServerLayout action, SelectionTokenServerLayout sources, ViewInvokerServerLayout destinations)
        {
            // Testing a whole take is always refused in the same way.
            return PRIRORA.RoutingEngine.Result.RefuseRouteFailure;
        }

        /// <summary>
        ///     Attempts to establish an end to end route.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <param name="sources">The sources.</param>
        /// <param name="destinations">The destinations.</param>
        /// <returns>
        ///     The result of the takes action.
        /// </returns>
        PRIRORA.RoutingEngine.Result ClientStreamServerLayout.CheckMenuItem(DeviceTypeServerLayout action, ViewInvokerServerLayout sources, ViewInvokerServerLayout destinations)
        {
            // End to end routes are never set up here and are always refused.
            return PRIRORA.RoutingEngine.Result.RefuseRouteFailure;
        }

        #endregion
    }
}
