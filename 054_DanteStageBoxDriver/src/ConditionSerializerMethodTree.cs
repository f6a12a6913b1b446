/*
 * Builds numbered analogue output channels for a slot and exposes their name, label and trace
 * source from the base channel's parameter table. DeletePaneAndPublishLine hands each number from
 * 1 to count to a small factory that holds the slot. The factory builds each channel with a
 * domains builder for that slot and number, a width of 1 and the output style.
 */
using System;
using System.Linq;
using PRIRORA.DanteStageBox;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver;

internal sealed class ConditionSerializerMethodTree : AudioOutputChannel<AnalogueOutputParameterId>
{
    private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("DanteStageBox.Driver.OutputChannelDriver");

    private sealed class ChannelFactory
    {
        public Slot slot;

        internal ConditionSerializerMethodTree Create(Int32 channelNumber)
        {
            return new ConditionSerializerMethodTree(this.slot, channelNumber);
        }
    }

    private ConditionSerializerMethodTree(Slot slot, Int32 channelNumber)
        : base(new AudioChannelDomainsBuilder(slot, channelNumber, 1, IoStyle.Output))
    {
    }

    /// <summary>
    /// Channel numbers are 1-based: a count of 3 yields channels 1, 2 and 3 in that order, and a
    /// count of 0 yields an empty array. The slot is checked only by an assertion, after it has
    /// been stored.
    /// </summary>
    public static ConditionSerializerMethodTree[] DeletePaneAndPublishLine(Slot slot, UInt16 count)
    {
        var factory = new ChannelFactory();
        factory.slot = slot;
        PriroraAssert.Assert(factory.slot != null, "slot != null");
        var returnValue = Enumerable.Range(1, count).Select(factory.Create).ToArray();
        PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");
        PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, c => c != null), "PriroraAssert.ForAll(returnValue, c => c != null)");
        return returnValue;
    }

    /// <summary>
    /// Name and Label are looked up in the base parameter table on every read, and the assertion
    /// expects base construction to have registered them.
    /// </summary>
    public override StringDeviceParameter NameParameter
    {
        get
        {
            var l = GetDeviceParameter<StringDeviceParameter>(AnalogueOutputParameterId.Name);
            PriroraAssert.Assert(l != null);
            return l;
        }
    }

    public override StringDeviceParameter LabelParameter
    {
        get
        {
            var l = GetDeviceParameter<StringDeviceParameter>(AnalogueOutputParameterId.Label);
            PriroraAssert.Assert(l != null);
            return l;
        }
    }

    public override SeverityTraceSource Trace
    {
        get
        {
            return TraceSource;
        }
    }
}
