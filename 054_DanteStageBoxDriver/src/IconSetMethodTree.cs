/*
 * Models a compensated microphone input channel whose gain handling is coordinated by a
 * GainAdjustmentHandler. DeletePaneAndPublishLine creates channels in bulk, numbering them from 1
 * and giving each the transmit offset of the supplied Dante channel ranges. The reported channel
 * number adds that offset to the base number. The constructor wires the mic gain and compensated
 * gain parameters into the handler, registers the pad and phantom power switches as range
 * modifiers, then refreshes the name. The handler is exposed through BitmapListMethodTree so that
 * device-wide settings can be pushed into it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.DanteStageBox;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver;

internal sealed class IconSetMethodTree :
    PageScopeMethodTree<CompensatedAudioInputChannelParameterId>,
    BitmapListMethodTree
{
    private static readonly SeverityTraceSource TraceSource = new
        SeverityTraceSource("DanteStageBox.Driver.CompensatedInputChannelDriver");

    private readonly GainAdjustmentHandler gainAdjustmentHandler;
    /// <summary>
    /// Holds zero until the factory's object initializer sets it, which happens only after the
    /// constructor, including RefreshName, has finished.
    /// </summary>
    private uint compensatedChannelsOffset;

    private sealed class ChannelFactory
    {
        public Slot slot;
        public uint compensatedChannelsOffset;

        internal IconSetMethodTree Create(Int32 channelNumber)
        {
            return new IconSetMethodTree(this.slot, channelNumber)
            {
                CompensatedChannelsOffset = compensatedChannelsOffset
            };
        }
    }

    private IconSetMethodTree(
       Slot slot,
       Int32 channelNumber)
        : base(slot, channelNumber, true)
    {
        // Both gain parameters are read through asserting getters, so the base constructor must
        // already have registered them before this body runs.
        gainAdjustmentHandler = new GainAdjustmentHandler(
           new List<DecibelValueDeviceParameter>
           {
               InsertTreeNodeAndPublishLine,
               CompensatedMicGain
           },
           MicGain.ConfigureMicGainRange);

        // The pad switch is paired with the constant -20f, and the phantom power override switch
        // is passed as a further modifier.
        gainAdjustmentHandler.ConfigureChannelGainRangeModifiers(
           MicPadEnable,
           -20f,
           PhantomPowerOverride);

        RefreshName();
    }

    public static IconSetMethodTree[] DeletePaneAndPublishLine(
       Slot slot,
       UInt16 count,
       DanteChannelRanges danteChannelRange)
    {
        var factory = new ChannelFactory();
        factory.slot = slot;
        PriroraAssert.Assert(factory.slot != null, "slot != null");
        PriroraAssert.Assert(danteChannelRange != null, "danteChannelRange != null");
        // Only the starting offset of the transmit range is used. For example, an offset of 8
        // makes channel 1 report as 9.
        factory.compensatedChannelsOffset = danteChannelRange.TxChannels.StartingOffset;

        var returnValue = Enumerable.Range(1, count)
           .Select(factory.Create)
           .ToArray();

        PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");

        PriroraAssert.Assert(
           PriroraAssert.ForAll(returnValue, c => c != null),
           "One or more result entries are null.");

        return returnValue;
    }

    public GainDeviceParameter InsertTreeNodeAndPublishLine
    {
        get
        {
            var parameter = GetDeviceParameter<GainDeviceParameter>(CompensatedAudioInputChannelParameterId.MicGain);
            PriroraAssert.Assert(parameter != null);
            return parameter;
        }
    }

    private CompensatedGainDeviceParameter CompensatedMicGain
    {
        get
        {
            var parameter = GetDeviceParameter<CompensatedGainDeviceParameter>(CompensatedAudioInputChannelParameterId.MicGainCompensated);
            PriroraAssert.Assert(parameter != null);
            return parameter;
        }
    }

    /// <summary>
    /// Yields exactly one handler, the one built in the constructor.
    /// </summary>
    IEnumerable<GainAdjustmentHandler> BitmapListMethodTree.BuildPartitionAndPublishLine
    {
        get
        {
            yield return gainAdjustmentHandler;
        }
    }

    void BitmapListMethodTree.FindTeltanexAndPublishLine(SwitchDeviceParameter autoPadEnable)
    {
    }

    private SwitchDeviceParameter MicPadEnable
    {
        get
        {
            var parameter = GetDeviceParameter<SwitchDeviceParameter>(CompensatedAudioInputChannelParameterId.MicPadEnable);
            PriroraAssert.Assert(parameter != null);
            return parameter;
        }
    }

    private SwitchDeviceParameter PhantomPowerOverride
    {
        get
        {
            var parameter = GetDeviceParameter<SwitchDeviceParameter>(CompensatedAudioInputChannelParameterId.MicGainPhantomPowerOverride);
            PriroraAssert.Assert(parameter != null);
            return parameter;
        }
    }

    public uint CompensatedChannelsOffset
    {
        get
        {
            return compensatedChannelsOffset;
        }
        set
        {
            compensatedChannelsOffset = value;
        }
    }

    /// <summary>
    /// Adds the offset to the base number and narrows the sum to UInt16. For a base of 2 and an
    /// offset of 16, the result is 18.
    /// </summary>
    public override UInt16 RenraTroComponentsChannelNumber
    {
        get
        {
            return (UInt16)(base.RenraTroComponentsChannelNumber + CompensatedChannelsOffset);
        }
    }

    public override StringDeviceParameter NameParameter
    {
        get
        {
            var parameter = GetDeviceParameter<StringDeviceParameter>(CompensatedAudioInputChannelParameterId.Name);
            PriroraAssert.Assert(parameter != null);
            return parameter;
        }
    }

    public override StringDeviceParameter LabelParameter
    {
        get
        {
            var parameter = GetDeviceParameter<StringDeviceParameter>(CompensatedAudioInputChannelParameterId.Label);
            PriroraAssert.Assert(parameter != null);
            return parameter;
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
