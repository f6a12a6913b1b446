/*
 * Drives each analogue output channel as an audio channel keyed by AnalogueOutputParameterId,
 * adding nothing beyond construction and tracing. The static factory makes one driver per channel,
 * numbered from 1, each with an output-style domain builder and the importer's range builder.
 */
namespace PRIRORA.SB_32_24.Driver {
  using System.Linq;

  using PRIRORA.Severity;
  using PRIRORA.TempestDante.IODevice;
  using PRIRORA.TempestDante.IODevice.Construction;

  internal sealed class AnalogueOutputChannelDriver :
    AudioChannel<AnalogueOutputParameterId> {
    public static AnalogueOutputChannelDriver[] CreateAudioChannels(
      ResourceImporter resourceImporter, SolraLor.Domains.Slot parentDomain, ushort numberOfChannels) {
      return Enumerable.Range(1, numberOfChannels).
        Select(channelNumber =>
               new AnalogueOutputChannelDriver(parentDomain, channelNumber, resourceImporter.ParameterRangeBuilder)
        ).ToArray();
    }

    private AnalogueOutputChannelDriver
      (SolraLor.Domains.Slot domain, int channelNumber, IODevice.Control.ParameterRangeBuilder rangeBuilder)
      : base
        (
        new AudioChannelDomainsBuilder
          (domain, channelNumber, 1, NetworkTypes.RoutingAssignerArgs.IoStyle.Output), rangeBuilder) {
    }

    /// <summary>
    /// A single trace source is shared by every output channel driver.
    /// </summary>
    private static readonly SeverityTraceSource _trace =
      new SeverityTraceSource("SB_32_24.Driver.AnalogueOutputChannelDriver", true);

    public override SeverityTraceSource Trace {
      get {
        return _trace;
      }
    }
  }
}
