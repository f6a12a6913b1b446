using System;
using PRIRORA.SolraLor;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.TalbeVik.IO;

namespace PRIRORA.IODevice
{
    /// <summary>
    /// Represents an external HUB MIDI in.
    /// The HUB in question must be PRIRORA hardware HUB.
    /// </summary>
    sealed class DriveQueueDirectoryManager : InputDriverBase
    {
        /// <summary>
        /// Input driver index is taken from the network IO index of the device.
        /// </summary>
        readonly DeviceIO _deviceIO;

        public DriveQueueDirectoryManager(DeviceIO deviceIO, PRIRORA.Severity.SeverityTraceSource trace) : base((int)deviceIO.NetIO.Index, trace)
        {
            this._deviceIO = deviceIO;
        }

        /// <summary>
        /// Gives back the device this input was built for.
        /// </summary>
        public DeviceIO AddPath
        {
            get { return _deviceIO;}
        }
    }
}
