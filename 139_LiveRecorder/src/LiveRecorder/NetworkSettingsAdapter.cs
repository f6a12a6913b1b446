/*
 * Presents a device's audio sub-host and IO collection to a Recorder through IProvidesRecorderIO,
 * handing out each IO's network domain rather than the IO object itself.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RehearseMode;

namespace LiveRecorder
{
	class NetworkSettingsAdapter : HardwareObject, IProvidesRecorderIO
	{
		private readonly SubHost subHost;
		private readonly DeviceIOCollection ioCollection;

		public NetworkSettingsAdapter (SubHost subHost, DeviceIOCollection ioCollection)
		{
			this.subHost = subHost;
			this.ioCollection = ioCollection;
		}

		SubHost IProvidesRecorderIO.AudioSubHost
		{
			get { return subHost; }
		}

		IEnumerable<Domain> IProvidesRecorderIO.Inputs
		{
			// Select is deferred, so each enumeration reads the collection as it stands at that
			// moment.
			get { return ioCollection.Inputs.Select (i => i.NetIO); }
		}

		IEnumerable<Domain> IProvidesRecorderIO.Outputs
		{
			get { return ioCollection.Outputs.Select (o => o.NetIO); }
		}

		Domain IProvidesRecorderIO.GetInput (ushort ioIndex)
		{
			var io = ioCollection.GetInput (ioIndex);
			// An index with no IO yields null instead of a domain.
			return (io == null) ? null : io.NetIO;
		}

		Domain IProvidesRecorderIO.GetOutput (ushort ioIndex)
		{
			var io = ioCollection.GetOutput (ioIndex);
			return (io == null) ? null : io.NetIO;
		}
	}
}
