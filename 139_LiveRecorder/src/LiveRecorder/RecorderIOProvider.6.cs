/*
 * Adapts an audio SubHost and a DeviceIOCollection to IProvidesRecorderIO. Each device input or
 * output is exposed as its NetIO Domain. Lookup by index passes through to the collection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RehearseMode;
using PRIRORA.SolraLor.Devices.XmlServerChannels;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;

namespace LiveRecorder
{
	internal class RecorderIOProvider : HardwareObject, IProvidesRecorderIO
	{
		public RecorderIOProvider(SubHost subHost, DeviceIOCollection ioCollection)
		{
			audioSubHost = subHost;
			deviceIOs = ioCollection;
		}

		readonly SubHost audioSubHost;
		readonly DeviceIOCollection deviceIOs;

		SubHost IProvidesRecorderIO.AudioSubHost
		{
			get { return audioSubHost; }
		}

		IEnumerable<Domain> IProvidesRecorderIO.Inputs
		{
			// A deferred projection, re-evaluated on each enumeration, so it reflects the
			// collection's contents at that time.
			get { return deviceIOs.Inputs.Select(io => io.NetIO); }
		}

		IEnumerable<Domain> IProvidesRecorderIO.Outputs
		{
			get { return deviceIOs.Outputs.Select(io => io.NetIO); }
		}

		Domain IProvidesRecorderIO.GetInput(UInt16 index)
		{
			// An index with no entry yields null instead of throwing. The output lookup below
			// works the same way.
			var dev = deviceIOs.GetInput(index);
			if (dev == null)
				return null;
			return dev.NetIO;
		}

		Domain IProvidesRecorderIO.GetOutput(UInt16 index)
		{
			var dev = deviceIOs.GetOutput(index);
			if (dev == null)
				return null;
			return dev.NetIO;
		}
	}
}
