/*
 * Adapts a DeviceIOCollection to IProvidesRecorderIO by exposing the NetIO domain of each device
 * input and output, along with the audio sub host it was given. Inputs and Outputs are projected
 * lazily, so each enumeration reflects the collection at that moment.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RehearseMode;

namespace LiveRecorder
{
	/// <summary>Holds io that domains can be assigned during normal operation</summary>
	internal class RecorderIOProvider : HardwareObject, IProvidesRecorderIO
	{
        private readonly DeviceIOCollection deviceIO;
        private readonly SubHost audioSubHost;

        public RecorderIOProvider(SubHost audioSubHost, DeviceIOCollection deviceIO) {
            this.audioSubHost = audioSubHost;
            this.deviceIO = deviceIO;
        }

        SubHost IProvidesRecorderIO.AudioSubHost {
            get { return audioSubHost; }
        }

        IEnumerable<Domain> IProvidesRecorderIO.Inputs {
            get { return deviceIO.Inputs.Select(io => io.NetIO); }
        }

        IEnumerable<Domain> IProvidesRecorderIO.Outputs {
            get { return deviceIO.Outputs.Select(io => io.NetIO); }
        }

        Domain IProvidesRecorderIO.GetInput(ushort index) {
            var io = deviceIO.GetInput(index);
            // When the collection has no io at the index, null is returned instead of a domain.
            return io == null ? null : io.NetIO;
        }

        Domain IProvidesRecorderIO.GetOutput(ushort index) {
            var io = deviceIO.GetOutput(index);
            return io == null ? null : io.NetIO;
        }
    }
}
