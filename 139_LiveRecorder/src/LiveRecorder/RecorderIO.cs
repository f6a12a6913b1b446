/*
 * Adapts a sub-host and a DeviceIOCollection to IProvidesRecorderIO. Each device input and output
 * is exposed as its NetIO domain. Index lookups pass a missing IO through as null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RehearseMode;

namespace LiveRecorder
{
    class RecorderIO : HardwareObject, IProvidesRecorderIO, IDisposable
    {
        private readonly SubHost subHost;
        private readonly DeviceIOCollection deviceIOs;

        public RecorderIO(SubHost subHost, DeviceIOCollection deviceIOs)
        {
            this.subHost = subHost;
            this.deviceIOs = deviceIOs;
        }

        SubHost IProvidesRecorderIO.AudioSubHost => subHost;

        /// <summary>
        /// The projection is lazy, so each enumeration reads the collection's inputs at that
        /// moment.
        /// </summary>
        IEnumerable<Domain> IProvidesRecorderIO.Inputs => deviceIOs.Inputs.Select(io => io.NetIO);

        IEnumerable<Domain> IProvidesRecorderIO.Outputs => deviceIOs.Outputs.Select(io => io.NetIO);

        Domain IProvidesRecorderIO.GetInput(ushort index)
        {
            // A null lookup result is returned as null rather than dereferenced.
            var io = deviceIOs.GetInput(index);
            if (io == null)
                return null;
            return io.NetIO;
        }

        Domain IProvidesRecorderIO.GetOutput(ushort index)
        {
            var io = deviceIOs.GetOutput(index);
            if (io == null)
                return null;
            return io.NetIO;
        }
    }
}
