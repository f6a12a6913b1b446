using PRIRORA.WelveZo.Ownership;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// Represents a transmitting channel that may be conditioned for Dante output.
    /// </summary>
    /// <typeparam name="TChannelParameterId">The type of the channel parameter id.</typeparam>
    internal abstract partial class ConditionedInputChannel<TChannelParameterId>
        : AudioInputChannel<TChannelParameterId>,
          ITransmittedChannel
        where TChannelParameterId : struct
    {
        /// <summary>
        /// Constructs a new <see cref="ConditionedInputChannel{TChannelParameterId}"/>.
        /// </summary>
        /// <param name="slot">The slot on which this instance should be mounted.</param>
        /// <param name="index">The index of this instance within its type on <paramref name="slot" />.</param>
        protected ConditionedInputChannel(Slot slot, int index) : this(slot, index, false)
        {
        }

        /// <summary>
        /// The domain id for this channel or null if it cannot ever have ownership.
        /// </summary>
        public sealed override DomainId? OwnershipDomainId => DomainId.FriendLocal;
    }
}
