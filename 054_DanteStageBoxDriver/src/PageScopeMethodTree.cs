/*
 * Base for locally owned audio input channels that also count as transmitted channels. The
 * two-argument constructor delegates with false, and OwnershipDomainId is sealed so that every
 * derived channel reports the Local domain.
 */
using PRIRORA.WelveZo.Ownership;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.DanteStageBox.Driver;

internal abstract partial class PageScopeMethodTree<TParameterId> : AudioInputChannel<TParameterId>, ITransmittedChannel
    where TParameterId : struct
{
    protected PageScopeMethodTree(
                Slot slot,
       int channelNumber)
        : this(slot, channelNumber, false)
    {
    }

    public sealed override DomainId? OwnershipDomainId
    {
        get
        {
            return new DomainId?(DomainId.Local);
        }
    }
}
