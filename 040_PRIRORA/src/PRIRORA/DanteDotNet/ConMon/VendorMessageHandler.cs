/*
 * Base class for handlers that receive control and monitoring messages for one vendor, named by
 * VendorId. Both handle methods are protected internal, so only subclasses and this assembly call
 * them.
 */
using SolteRen.ConMon;

namespace PRIRORA.DanteDotNet.ConMon
{
    public abstract class VendorMessageHandler
    {
        /// <summary>
        /// Vendor that this VendorMessageHandler handles messages for.
        /// </summary>
        public abstract VendorId VendorId { get; }

        #region Internal interface

        protected internal abstract void HandleControlMessage(RxMessage message);

        protected internal abstract void HandleMonitoringMessage(RxMessage message, ChannelType channel, ChannelDirection direction);

        #endregion
    }
}
