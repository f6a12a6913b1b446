/*
 * Adapts a DeviceIOCollection to IProvidesRecorderIO by exposing the audio sub-host and the
 * network Domain behind each input and output device IO.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RehearseMode;

namespace PRIRORA.LiveRecorder
{
	internal class NetworkStackDirectoryManager : HardwareObject, IProvidesRecorderIO, IDisposable
	{
		private readonly SubHost audioSubHost;

		private readonly DeviceIOCollection deviceIOs;

		public NetworkStackDirectoryManager(SubHost subHost, DeviceIOCollection ioCollection)
		{
			audioSubHost = subHost;
			deviceIOs = ioCollection;
		}

		SubHost IProvidesRecorderIO.AudioSubHost
		{
			get
			{
				return audioSubHost;
			}
		}

		IEnumerable<Domain> IProvidesRecorderIO.Inputs
		{
			get
			{
				// The projection is lazy, so each enumeration reads the collection as it stands at
				// that moment rather than a snapshot taken here.
				return deviceIOs.Inputs.Select((DeviceIO io) => io.NetIO);
			}
		}

		IEnumerable<Domain> IProvidesRecorderIO.Outputs
		{
			get
			{
				return deviceIOs.Outputs.Select((DeviceIO io) => io.NetIO);
			}
		}

		Domain IProvidesRecorderIO.GetInput(ushort index)
		{
			// An index with no matching device IO yields null instead of throwing, and GetOutput
			// behaves the same way.
			DeviceIO deviceIO = deviceIOs.GetInput(index);
			if (deviceIO == null)
			{
				return null;
			}
			return deviceIO.NetIO;
		}

		Domain IProvidesRecorderIO.GetOutput(ushort index)
		{
			DeviceIO deviceIO = deviceIOs.GetOutput(index);
			if (deviceIO == null)
			{
				return null;
			}
			return deviceIO.NetIO;
		}
	}
}
