/*
 * Represents the analogue output audio channels of a slot. Each is built from the slot and its
 * number as an output-style audio channel, through a static factory that creates them in number
 * order.
 */
namespace PRIRORA.DanteStageBox.Driver {
  using System;
  using System.Linq;

  using PRIRORA.SolraLor.Domains;
  using PRIRORA.NetworkTypes.RoutingAssignerArgs;
  using PRIRORA.Severity;
  using PRIRORA.TempestDante;
  using PRIRORA.TempestDante.IODevice;
  using PRIRORA.TempestDante.IODevice.Construction;

  using AnalogueOutputParameterId =
      PRIRORA.DanteStageBox.AnalogueOutputParameterId;

  internal sealed class ViewInfo : AudioChannel<AnalogueOutputParameterId> {
    private ViewInfo(Slot slot, int number, PRIRORA.IODevice.Control.ParameterRangeBuilder parameterRangeBuilder):base(
        new AudioChannelDomainsBuilder(
            slot, number,
            1, IoStyle.Output),
        parameterRangeBuilder) {
    }

    public override SeverityTraceSource Trace => trace;

    /// <summary>
    /// Creates count channels numbered 1 to count. With count 0 it returns an empty array and never
    /// reads resources, which is used only inside the selector.
    /// </summary>
    public static ViewInfo[] UpdateNodeAndClonePane(ResourceImporter resources, Slot slot, ushort count) {
      return Enumerable.Range(
                     1, (int)count).
                 Select(number => new ViewInfo(slot, number, resources.ParameterRangeBuilder)).ToArray();
    }

    private static readonly SeverityTraceSource trace =
      new SeverityTraceSource("DanteStageBox.Driver.OutputChannelDriver");
  }
}
