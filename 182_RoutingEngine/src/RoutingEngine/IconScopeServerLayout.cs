namespace PRIRORA.RoutingEngine
{
    using System.ComponentModel.Composition;
    using System.Diagnostics;

    using PRIRORA.SolraLor;
    using PRIRORA.RoutingEngine;
    using PRIRORA.RoutingEngine.Streaming;
    using PRIRORA.Severity;

    /// <summary>
    /// A class capable of resolving streams.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class IconScopeServerLayout
    {
        /// <summary>
        /// Reference to trace source in main engine.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = DeploymentEditorServerLayout.nextPropStore;

        /// <summary>
        /// The router driven by this resolver.
        /// </summary>
        private readonly DeploymentServerLayout router;

        /// <summary>
        /// Initializes a new instance of the <see cref="IconScopeServerLayout"/> class.
        /// </summary>
        /// <param name="router">
        /// The router.
        /// </param>
        [ImportingConstructor]
        private IconScopeServerLayout(DeploymentServerLayout router)
        {
            this.router = router;
        }

        /// <summary>
        /// Changes the state of a stream.
        /// </summary>
        /// <param name="path">
        /// The input path.
        /// </param>
        /// <param name="stream">
        /// The stream.
        /// </param>
        /// <returns>
        /// TRUE if the stream is successfully resolved.
        /// </returns>
        public Result SearchPartition(DeviceTypeServerLayout path, DiskSetServerLayout stream)
        {
            // Every request is traced before it is split into internal and external handling.
            traceSource.TraceEvent(
                TraceEventType.Verbose, 
                0, 
                "ChangeStateOfStream({0}, {1})", 
                path, 
                stream);

            // Any stream that is not an InternalStream goes to the external handler.
            var internalStream = stream as InternalStream;
            if (internalStream == null)
            {
                return this.ResolveExternalStream(path, stream);
            }

            return this.ResolveInternalStream(path, internalStream);
        }

        /// <summary>
        /// Resolves an internal stream.
        /// </summary>
        /// <param name="path">
        /// The path for this stream.
        /// </param>
        /// <param name="stream">
        /// The stream to resolve.
        /// </param>
        /// <returns>
        /// The result of the attempt.
        /// </returns>
        private Result ResolveInternalStream(DeviceTypeServerLayout path, InternalStream stream)
        {
            var signal = stream.Signal;
            switch (signal)
            {
                // Only these signals need a device to resolve them; Raw needs no device.
                case Signals.Ip:
                case Signals.Tcp:
                case Signals.Intercom:
                    bool ignored;
                    var device = this.router.DisableWindow(stream, out ignored);
                    if (device != null)
                    {
                        return device.SortReference(path, stream);
                    }

                    // else, cannot resolve silently...
                    return Result.NotSupported;

                case Signals.Raw:
                    return Result.Ok;

                default:
                    // Cannot resolve a stream of any signal-type!
                    return Result.NotSupported;
            }
        }

        /// <summary>
        /// Handling external streams.
        /// </summary>
        /// <param name="path">
        /// The path to use.
        /// </param>
        /// <param name="stream">
        /// The stream.
        /// </param>
        /// <returns>
        /// The result of trying.
        /// </returns>
        private Result ResolveExternalStream(DeviceTypeServerLayout path, DiskSetServerLayout stream)
        {
            var externalStream = stream as RegistryServerLayout;
            if (externalStream == null)
            {
                // Other non-internal streams need no resolution and count as resolved.
                return Result.Ok;
            }

            var signal = stream.Signal;

            bool ignored;
            // The device is chosen by signal and by the terminal on the Rx side of the external
            // stream.
            var device = this.router.ExitActivator(signal, externalStream.Rx.Terminal, out ignored);
            if (device == null)
            {
                return Result.NotSupported;
            }

            return ConditionTypeServerLayout.SearchPartition(device, path, externalStream);
        }
    }
}
