/*
 * Exposes an audio sub-host and a device's inputs and outputs through IProvidesRecorderIO, mapping
 * each DeviceIO to its NetIO domain for the recorder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RehearseMode;

namespace LiveRecorder
{
	internal class RecorderIOProvider : HardwareObject, IProvidesRecorderIO, IDisposable
	{
		private readonly SubHost audioSubHost;
		private readonly DeviceIOCollection deviceIOs;

		public RecorderIOProvider (SubHost audioSubHost, DeviceIOCollection deviceIOs)
		{
			this.audioSubHost = audioSubHost;
			this.deviceIOs = deviceIOs;
		}

		SubHost IProvidesRecorderIO.AudioSubHost { get { return audioSubHost; } }

		IEnumerable<Domain> IProvidesRecorderIO.Inputs
		{
			// Select is deferred, so NetIO is read when the caller enumerates the result, not when
			// the property is read.
			get { return deviceIOs.Inputs.Select (io => io.NetIO); }
		}

		IEnumerable<Domain> IProvidesRecorderIO.Outputs
		{
			get { return deviceIOs.Outputs.Select (io => io.NetIO); }
		}

		Domain IProvidesRecorderIO.GetInput (ushort index)
		{
			// An index with no matching input returns null here instead of throwing.
			DeviceIO input = deviceIOs.GetInput (index);
			return (input == null) ? null : input.NetIO;
		}

		Domain IProvidesRecorderIO.GetOutput (ushort index)
		{
			DeviceIO output = deviceIOs.GetOutput (index);
			return (output == null) ? null : output.NetIO;
		}
	}
}
