/*
 * Abstract transmitted audio input channel whose ownership domain is fixed to audio.
 */
using PRIRORA.WelveZo.Ownership;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.DanteStageBox.Driver
{
  internal abstract partial class LineServiceDriveConverter : AudioInputChannel, ITransmittedChannel
  {
    /// <summary>
    /// Chains to the three-argument constructor, passing false as the third argument.
    /// </summary>
    protected LineServiceDriveConverter(Slot nameToken, int reasonCount)
      : this(nameToken, reasonCount, false)
    {
    }

    /// <summary>
    /// Sealed, so subclasses cannot report a different domain.
    /// </summary>
    public sealed override DomainId? OwnershipDomainId => DomainId.Audio;
  }
}
