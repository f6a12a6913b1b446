/*
 * Abstract base for transmitted audio input channels whose ownership is fixed to the device
 * domain.
 */
using PRIRORA.WelveZo.Ownership;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.DanteStageBox.Driver
{
    internal abstract partial class ClientSetOutlineAttribute : AudioInputChannel, ITransmittedChannel
    {
        /// <summary>
        /// Chains to the three-argument constructor with false as its last argument.
        /// </summary>
        protected ClientSetOutlineAttribute(Slot slot, int channelNumber) : this(slot, channelNumber, false)
        {
        }

        /// <summary>
        /// Sealed, so subclasses cannot override this domain.
        /// </summary>
        public sealed override DomainId? OwnershipDomainId => DomainId.Device;
    }
}
