/*
 * Finds the parameter control provider behind a DSP destination address. LoadCondition rejects
 * source addresses, looks the address up among the registered DSP dests, then asks the control
 * registry for that dest's provider. Each failure is logged to the trace source and returns null.
 * FormatLine builds on this to collect the provider's controllers and monitors for the dest's
 * index.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.ConsoleIO.Control;
using PRIRORA.DspIO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.Severity;

namespace PRIRORA.ConsoleIO
{
  [Export]
  [PartCreationPolicy(CreationPolicy.Shared)]
  internal sealed class EditorConverter
  {
    private static readonly SeverityTraceSource trace = new SeverityTraceSource("ConsoleIO.Control.DspAudioParameterControllersLookup");

    private readonly DspIORegistry dspIORegistry;

    private readonly DspDestParameterControlRegistry parameterControlRegistry;

    [ImportingConstructor]
    private EditorConverter(DspIORegistry dspIORegistry, DspDestParameterControlRegistry parameterControlRegistry)
    {
      this.dspIORegistry = dspIORegistry;
      this.parameterControlRegistry = parameterControlRegistry;
    }

    public IProvidesParameterControl LoadCondition(Address address, out int destIndex)
    {
      // destIndex stays 0 on every failure path and is set only once a provider is found.
      destIndex = 0;
      if (address.IsSource)
      {
        trace.TraceEvent(TraceEventType.Information,
                         0,
                         "Parameter control at sources is not supported ({0}).",
                         address);
        return null;
      }
      int index;
      IDspDest dest = dspIORegistry.Dests.GetByAddress(address, out index);
      if (dest == null)
      {
        trace.TraceEvent(TraceEventType.Information,
                         0,
                         "{0} does not map to a valid DSP dest.",
                         address);
        return null;
      }
      IProvidesParameterControl provider = parameterControlRegistry.GetProvider(dest);
      if (provider == null)
      {
        trace.TraceEvent(TraceEventType.Verbose,
                         0,
                         "No parameter control is provided for {0}.",
                         dest);
        return null;
      }
      destIndex = index;
      return provider;
    }

    public bool FormatLine(Address address, out IMapsToParameter[] controllers)
    {
      controllers = null;
      int index;
      IProvidesParameterControl provider = LoadCondition(address, out index);
      if (provider == null) { return false; }
      System.Collections.Generic.IEnumerable<IMapsToParameter> mapped = provider.GetControllersAndMonitors(index);
      // A found provider returns true even if it yields no sequence, and controllers then stays
      // null, so callers must check both results.
      if (mapped != null)
      {
        // ToArray materializes the sequence once, so the result no longer depends on later
        // enumeration of the provider's sequence.
        controllers = mapped.ToArray();
      }
      return true;
    }
  }
}
