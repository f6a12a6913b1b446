namespace Blacklight.Bridge
{
    using System.ComponentModel.Composition;
    using PRIRORA.Blacklight;
    using PRIRORA.Blacklight.Bridge.Config;
    using PRIRORA.BlacklightIIBridge.Driver;
    using PRIRORA.DualDomainRouting;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Connections;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// See <see cref="TdmConnectionsAutoBuilder" />.
    /// Creates Blacklight connections built from data stored in the device config.
    /// The implementation for this class is provided by the device itself 
    /// because how the remote TDM terminal is connected is device specific.
    /// </summary>
    /// <seealso cref="PRIRORA.DualDomainRouting.TdmConnectionsAutoBuilder" />
    [Export(typeof(IBlacklightBridgeInitComponent))]
    internal class AssistantSet : TdmConnectionsAutoBuilder, IBlacklightBridgeInitComponent
    {
        /// <summary>
        /// Remote Bridge devices TDM Terminal port number.
        /// </summary>
        public const int logCollection = 1;

        /// <summary>
        /// A private trace source handed to the base class through the Trace override, so this
        /// builder's messages appear under their own name.
        /// </summary>
        private readonly SeverityTraceSource cancelDisposed =
            new SeverityTraceSource(
                "BridgeBlacklightConnectionsAutoBuilder",
                System.Diagnostics.SourceLevels.Information);

        [ImportingConstructor]
        public AssistantSet(
            ConfiguredBridgeDeviceDetector outputCollection,
            LocalHostBlacklightConnectionFactory childWrapper)
            : base(outputCollection, childWrapper)
        {
        }

        /// <summary>
        /// See <see cref="TdmConnectionsAutoBuilder" />.
        /// </summary>
        protected override SeverityTraceSource Trace => this.cancelDisposed;

        /// <summary>
        /// See <see cref="TdmConnectionsAutoBuilder" />.
        /// Get's the remote ethernet connection terminal that's used as 
        /// the TDM connection source.
        /// In this case use the device's TDM port number.
        /// </summary>
        /// <param name="remoteDeviceHostId">The remote host IP address.</param>
        /// <returns>
        /// Returns the remote ethernet connection terminal id that's used as 
        /// the TDM connection source.
        /// </returns>
        protected override Terminal GetRemoteTdmTerminal(HostID remoteDeviceHostId)
        {
            // A default host id means no remote address is known, and a terminal built from it
            // would not point at a real device.
            PriroraAssert.Assert(remoteDeviceHostId != HostID.Default);
            // Every remote bridge exposes its TDM source on the same fixed terminal port, whatever
            // the local port number is.
            return new Terminal(remoteDeviceHostId, logCollection);
        }
    }
}
