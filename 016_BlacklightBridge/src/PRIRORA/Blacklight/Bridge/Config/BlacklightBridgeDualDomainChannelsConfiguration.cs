/*
 * Describes one direction of a Blacklight port's dual-domain channels as whatever the VTL count
 * leaves free. The channel count and starting offset are computed from the provider on every read,
 * so they always reflect its current count. Provider count changes are re-raised as CountChanged
 * with this object as sender, which is how the configuration manager learns which port to rebuild.
 */
using System;
using System.Threading;

using PRIRORA.DualDomainRouting;

namespace PRIRORA.Blacklight.Bridge.Config
{
    /// <summary>
    /// By querying its associated BlacklightBridgeVirtualTieLineCountProvider, describes the current
    /// dual-domain channel configuration of a Blacklight Bridge port operating in either direction (input from, or 
    /// output to TDM).
    /// </summary>
    public class BlacklightBridgeDualDomainChannelsConfiguration : ISpecifiesDualDomainChannelsConfiguration
    {
        private readonly int blacklightPortNumber;

        private readonly IProvidesBlacklightBridgeVirtualTieLineCount virtualTieLineCountProvider;

        private EventHandler countChanged;

        public BlacklightBridgeDualDomainChannelsConfiguration(IProvidesBlacklightBridgeVirtualTieLineCount
                                                                   virtualTieLineCountProvider)
        {
            // The port number is read once. Later reads return this copy, not the provider's
            // value.
            blacklightPortNumber = virtualTieLineCountProvider.BlacklightPortNumber;
            this.virtualTieLineCountProvider = virtualTieLineCountProvider;

            this.virtualTieLineCountProvider.CountChanged += CtxCountChange;
        }

        /// <summary>
        /// Uses the same compare-and-retry delegate swap as the configuration manager's event, so
        /// concurrent subscribers are not lost.
        /// </summary>
        public event EventHandler CountChanged
        {
            add
            {
                EventHandler eh;
                var sc = countChanged;
                do
                {
                    eh = sc;
                    var nsc = eh + value;
                    sc = Interlocked.CompareExchange(ref countChanged, nsc, eh);
                } while (!ReferenceEquals(sc, eh));
            }
            remove
            {
                EventHandler eh;
                var sc = countChanged;
                do
                {
                    eh = sc;
                    var nsc = eh - value;
                    sc = Interlocked.CompareExchange(ref countChanged, nsc, eh);
                } while (!ReferenceEquals(sc, eh));
            }
        }

        /// <summary>
        /// Channels left after the VTLs. For example, 16 VTLs give 256 − 16 = 240 channels.
        /// </summary>
        public ushort ChannelCount => (ushort) (BlacklightBridgeConstants.MaxChannels - virtualTieLineCountProvider.Count);
        public ushort StartingChannelOffset => CalculateStartingChannelOffset();

        public int BlacklightPortNumber => blacklightPortNumber;

        #region Event Dispatching

        private void OnCountChanged()
        {
            countChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Private Functions

        private void CtxCountChange(object sender, EventArgs args)
        {
            OnCountChanged();
        }

        /// <summary>
        /// The offset works out to the VTL count, so the channels sit at the top of the 256-channel
        /// range. With 16 VTLs, 240 channels start at offset 16, covering channels 16 to 255. When
        /// the channel count is 0, the offset is 0 rather than 256.
        /// </summary>
        private ushort CalculateStartingChannelOffset()
        {
            return ChannelCount == 0 ? (ushort) 0 : (ushort) (256 - ChannelCount);
        }

        #endregion
    }
}
