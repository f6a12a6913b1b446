using System.Collections.Generic;
using System.Linq;
using PRIRORA.AudioEngineLib;
using PRIRORA.BulkIO;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.ConsoleIO
{
  /// <summary>
  /// Handles a Fx Loop Madi Port Range - i.e. Fx Loop (usually labelled Fx) Madi Connectors.
  /// </summary>
  public sealed class FxLoopMadiPortRangeDriver : MadiPortRangeDriver
  {
    private static readonly SeverityTraceSource s_traceSource = new SeverityTraceSource("FxLoopMadiPortRangeDriver");

    /// <summary>
    /// The number of audio channels supported per Madi port.
    /// </summary>
    private static readonly ushort s_channelsCountPerMadiPort = Options.Options.IsBroadcastFamily ? (ushort)48 : (ushort)14;

    private readonly string m_shortClassification;

    /// <summary>
    /// Ctor.
    /// </summary>
    /// <param name="name">The item's name.</param>
    /// <param name="index">The index of this <see cref="MadiPortRangeDriver"/>.</param>
    /// <param name="madiConnectors">Connectors describing primary madi, secondary madi, redundancy manager,
    /// redundant madi (each a pair of madi ports for handling audio channels).</param>
    /// <param name="shortClassification">Classification/name of this madi port range.</param>
    public FxLoopMadiPortRangeDriver(
      string name, int index, IEnumerable<MadiConnector> madiConnectors, AssignerRegularity regularity,
      string shortClassification)
      : base(index, CreatePortDrivers(madiConnectors), RedundancyRank.Main)
    {
      PriroraAssert.Assert(name != null, "name != null");
      PriroraAssert.Assert(madiConnectors != null, "madiConnectors != null");
      PriroraAssert.Assert(
        PriroraAssert.ForAll(madiConnectors, c => c != null),
        "PriroraAssert.ForAll(madiConnectors, connectorPair => connectorPair != null)");
      PriroraAssert.Assert(shortClassification != null, "shortClassification != null");

      Name = name;
      m_shortClassification = shortClassification;
      Regularity = regularity;
    }

    /// <summary>
    /// Each connector becomes one primary port driver whose IndexOnHost is the connector's position
    /// in the sequence: the third connector gets index 2. The drivers are not associated with a
    /// host or group.
    /// </summary>
    private static IEnumerable<PrimaryMadiPortDriver> CreatePortDrivers(IEnumerable<MadiConnector> madiConnectors)
    {
      PriroraAssert.Assert(madiConnectors != null, "madiConnectors != null");
      // Select is lazy, so the drivers are only created when the base class enumerates the
      // sequence, and enumerating it again creates new instances.
      return
        madiConnectors.Select(
          (c, i) => new MainDspCorePrimaryMadiPortDriver(
            new MadiPortNetDomains(c, s_channelsCountPerMadiPort), null) { IndexOnHost = i, AssociateWithHost = false, AssociateWithGroup = false });
    }

    public override string ShortClassification
    {
      get { return m_shortClassification; }
    }

    public override SeverityTraceSource Trace
    {
      get { return s_traceSource; }
    }
  }
}
