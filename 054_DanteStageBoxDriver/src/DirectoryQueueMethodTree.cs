/*
 * Defines a GPI input channel for one slot and channel number, built through a GPI domains builder
 * with the input style, that reports through its own trace source.
 */
using System;
using PRIRORA.DanteStageBox;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.DanteStageBox.Driver;

internal sealed class DirectoryQueueMethodTree : DanteDeviceIO<GpiInputParameterId>
{
    /// <summary>
    /// The field is static, so every GPI input channel shares this one source.
    /// </summary>
    private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("DanteStageBox.Driver.GpiInput");

    public DirectoryQueueMethodTree(Slot slot, Int32 channelNumber)
        : base(new GpiChannelDomainsBuilder(slot, channelNumber, IoStyle.Input))
    {
    }

    public override SeverityTraceSource Trace
    {
        get
        {
            return TraceSource;
        }
    }
}
