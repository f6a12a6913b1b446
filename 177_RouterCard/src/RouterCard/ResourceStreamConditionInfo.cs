/*
 * Midi input driver that only keeps the device IO it belongs to. The base driver is given that
 * device's network index and the trace source, and SaveRegistry returns the device IO.
 */
using System;
using PRIRORA.Severity;
using PRIRORA.SolraLor;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.MidiIO;
using PRIRORA.IODevice.Memory;

namespace RouterCard
{
    /// <summary>
    /// Midi input port (hardware in to router)
    /// </summary>
    sealed class ResourceStreamConditionInfo : InputDriverBase
    {
        readonly DeviceIO deviceIO;
        public ResourceStreamConditionInfo(DeviceIO deviceIO, SeverityTraceSource trace)
            : base(deviceIO.NetIO.Index, trace)
        {
            this.deviceIO = deviceIO;
        }

        public DeviceIO SaveRegistry
        {
            get { return deviceIO; }
        }
    }
}
