/*
 * Diagnostic events builder used by SelectionResolver; for each event id and slot the base passes
 * in, BuildOne creates a plain DiagnosticEvent.
 */
using PRIRORA.ZenleLin.Driver;
using PRIRORA.WelveZo;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.JalveVik;


namespace ZenleLin.Driver
{
  internal sealed class ToolboxConverter : DiagnosticEventsBuilder<DiagnosticEvent>
  {
    public ToolboxConverter() {}
    protected override DiagnosticEvent BuildOne(EventId eventId, Slot slot)
    {
      return new DiagnosticEvent(eventId, slot);
    }
  }
}
