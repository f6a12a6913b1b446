/*
 * Driver for PatchR units, built on the shared stage-box driver. The attributes declare the
 * hardware's I/O counts and protocol support. The overrides supply the two trace sources, turn off
 * overheating announcements, name sub-hosts and choose the generic audio I/O builder. The nested
 * factory is built from a classification and creates one driver for each host and index the base
 * factory passes to it.
 */
using System;

using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.MixedFormatStageBox.Annotations;
using PRIRORA.MixedFormatStageBox.Driver;
using PRIRORA.MixedFormatStageBox.Driver.Construction;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;

namespace PRIRORA.PatchR.Driver
{
/// <summary>
/// Declares 32 audio inputs and 32 outputs, none with mic inputs, 4 GPIs and 4 GPOs, one
/// temperature sensor, two PSUs and no fans.
/// </summary>
[DeviceClassification("PatchR", false)]
[MixedFormatStageBox.Driver.DeviceSpecification(
  audioInputCount: 32,
  audioOutputCount: 32,
  audioInputsWithMic: new ushort[] {},  
  lineOnlyInputsHaveGain: false,
  gpiInputCount: 4,
  gpiOutputCount: 4,
  gposHaveOwnership: false,
  rensaviaInputCount: 0,
  rensaviaOutputCount: 0,
  temperatureSensorCount: 1,
  psuCount: 2,
  fanCount: 0,
  ImplementsRenraTroProtocol = true)]
[DeviceContracts]
public class DeviceDriver : MixedFormatStageBox.Driver.DeviceDriver
{
    //a reason for the two instances of trace is so that it is
    //possible to have the info messages stand out when viewing the logs, and the very verbose debug messages.
    private static readonly SeverityTraceSource
        trace = new SeverityTraceSource("PatchR.Driver.DeviceDriver");
    // Filtered at Information level, unlike the unfiltered trace source above.
    private static readonly SeverityTraceSource
        infoTrace = new SeverityTraceSource("PatchR.Driver.DeviceDriver(info)", System.Diagnostics.SourceLevels.Information);


    public DeviceDriver(IHostsDevices host, UInt16 indexOnHost) : base(host, indexOnHost) { }
    public override SeverityTraceSource Trace
    {
        get
        {
            return trace;
        }
    }

    public override SeverityTraceSource InfoTrace
    {
        get
        {
            return infoTrace;
        }
    }

    // overheating is not announced for this device
    public override bool ShouldAnnounceOverheating
    {
        get { return false; }
    }

    // The name is just the sub-host id's own description text.
    protected override string NameFromSubHostId(SubHostId subHostId)
    {
        return subHostId.ToDescription();
    }

    // Uses the generic builder, with no PatchR-specific audio I/O layout.
    protected override TempestDante.IODevice.Construction.AudioDeviceIOBuilder GetAudioDeviceIOBuilder()
    {
        return new GenericAudioDeviceIOBuilder();
    }

    internal sealed class DriveTypeDriveConverter : DriverFactory<DeviceDriver>
    {
        internal DriveTypeDriveConverter(DeviceClassification nameToken)
            :base(nameToken)
        {}

        /// <summary>
        /// Each call builds a new driver for the given host and index.
        /// </summary>
        protected override DeviceDriverBase CreateDevice(IHostsDevices host, UInt16 indexOnHost)
        {
            return new DeviceDriver(host, indexOnHost);
        }
    }
}
}
