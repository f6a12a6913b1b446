/*
 * Part of the generic input channel base. It adds a two-argument constructor that chains to the
 * three-argument constructor with false. It also adds a sealed override that makes every derived
 * input channel report the Prirora ownership domain.
 */
using JetBrains.Annotations;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;

namespace PRIRORA.DanteStageBox.Driver
{
    internal abstract partial class InputChannelDriver<TParameterId> : AudioInputChannel<TParameterId>, ITransmittedChannel
        where TParameterId : struct
    {
        #region Constructors

        protected InputChannelDriver([NotNull] Slot slot, int channelIndex)
            : this(slot, channelIndex, false)
        {
        }

        #endregion

        #region Public overriden properties

        public sealed override DomainId? OwnershipDomainId
            => DomainId.Prirora;

        #endregion
    }
}
