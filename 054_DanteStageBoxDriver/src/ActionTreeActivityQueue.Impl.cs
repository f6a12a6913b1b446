/*
 * Part of an abstract audio input channel that also implements ITransmittedChannel, adding a
 * two-argument constructor and a fixed ownership domain.
 */
namespace PRIRORA.DanteStageBox.Driver
{
    using PRIRORA.WelveZo.Ownership;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.TempestDante.IODevice;

    internal abstract partial class ActionTreeActivityQueue : AudioInputChannel, ITransmittedChannel
    {
        /// <summary>
        /// Chains to the three-argument constructor, passing false as the last argument.
        /// </summary>
        protected ActionTreeActivityQueue(Slot queryHeader, int currentKeywords) : this(queryHeader, currentKeywords, false)
        {
        }

        /// <summary>
        /// Sealed, so every derived channel reports domain 1 and never null.
        /// </summary>
        public sealed override DomainId? OwnershipDomainId
        {
            get
            {
                return new DomainId?((DomainId)1);
            }
        }
    }
}
