/*
 * Driver-specific diagnostic event that passes its id and slot to the base event and supplies its
 * own parameter prefix and builder.
 */
using PRIRORA.WelveZo;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.DanteStageBox.Driver
{
  public sealed class DiagnosticEvent : TempestDante.IODevice.DiagnosticEvent
  {
    internal DiagnosticEvent(EventId nameToken, Slot reasonCount)
      : base(nameToken, reasonCount)
    {
    }

    protected override string ParameterNamePrefix => "DanteStageBox.DiagnosticEvent.";

    private IBuildsRenraTroDeviceParameters currentCategory;
    /// <summary>
    /// Returns the private field as it stands; only this class can assign it.
    /// </summary>
    public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder() => currentCategory;
  }
}
