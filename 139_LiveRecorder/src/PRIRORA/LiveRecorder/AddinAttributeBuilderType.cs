/*
 * Adapts a SubHost and a DeviceIOCollection to IProvidesRecorderIO, exposing each device input and
 * output as its NetIO Domain. Index lookups return null when the collection yields no DeviceIO.
 */
using PRIRORA.SolraLor.Domains;
using PRIRORA.IODevice;
using PRIRORA.RehearseMode;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.LiveRecorder
{
	internal class AddinAttributeBuilderType : HardwareObject, IProvidesRecorderIO
	{
		private readonly SubHost audioSubHost;
		private readonly DeviceIOCollection deviceIOs;

		public AddinAttributeBuilderType(SubHost audioSubHost, DeviceIOCollection deviceIOs)
		{
			this.audioSubHost = audioSubHost;
			this.deviceIOs = deviceIOs;
		}

		SubHost IProvidesRecorderIO.AudioSubHost => audioSubHost;

		/// <summary>
		/// Select is lazy, so each enumeration reads the collection's current inputs rather than a
		/// snapshot; Outputs behaves the same.
		/// </summary>
		IEnumerable<Domain> IProvidesRecorderIO.Inputs => deviceIOs.Inputs.Select(p => p.NetIO);

		IEnumerable<Domain> IProvidesRecorderIO.Outputs => deviceIOs.Outputs.Select(p => p.NetIO);

		Domain IProvidesRecorderIO.GetInput(ushort index)
		{
			DeviceIO io = deviceIOs.GetInput(index);

			return io?.NetIO;
		}

		Domain IProvidesRecorderIO.GetOutput(ushort index)
		{
			DeviceIO io = deviceIOs.GetOutput(index);

			return io?.NetIO;
		}
	}
}
