/*
 * Adapts a sub host and a DeviceIOCollection to IProvidesRecorderIO, exposing each device IO as
 * its NetIO domain. The input and output sequences are projections made with deferred LINQ Select,
 * so each enumeration walks the collection's sequence again.
 */
using System;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RehearseMode;

namespace LiveRecorder
{
	class RecorderIOProvider : HardwareObject, IProvidesRecorderIO, IDisposable
	{
		readonly SubHost  audioSubHost;
		readonly DeviceIOCollection deviceIOs;

		public RecorderIOProvider(SubHost audioSubHost, DeviceIOCollection deviceIOs)
		{
			this.audioSubHost = audioSubHost;
			this.deviceIOs = deviceIOs;
		}

		#region *** IProvidesRecorderIO ***
		SubHost IProvidesRecorderIO.AudioSubHost
		{
			get
			{
				return audioSubHost;
			}
		}

		System.Collections.Generic.IEnumerable<Domain> IProvidesRecorderIO.Inputs
		{
			get { return deviceIOs.Inputs.Select(io => io.NetIO); }
		}

		System.Collections.Generic.IEnumerable<Domain> IProvidesRecorderIO.Outputs
		{
			get { return deviceIOs.Outputs.Select(io => io.NetIO); }
		}

		Domain IProvidesRecorderIO.GetInput(ushort index)
		{
			DeviceIO input = deviceIOs.GetInput(index);
			// A null DeviceIO for the index maps to a null domain instead of a dereference.
			// GetOutput follows the same rule.
			return input == null ? null : input.NetIO;
		}

		Domain IProvidesRecorderIO.GetOutput(ushort index)
		{
			DeviceIO output = deviceIOs.GetOutput(index);
			return output == null ? null : output.NetIO;
		}
		#endregion
	}
}
