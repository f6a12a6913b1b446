/*
 * Represents one GPI input on a slot as a Dante device IO keyed by GPI input parameter ids, and
 * reports to its own trace source.
 */
using PRIRORA.SolraLor.Domains;
using PRIRORA.MadiBridge;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace MadiBridge.Driver {
	internal sealed class PartitionTypeDirectoryManager : DanteDeviceIO<GpiInputParameterId> {
		private static readonly SeverityTraceSource trace = new SeverityTraceSource("MadiBridge.Driver.GpiInput");

		public override SeverityTraceSource Trace => trace;

		/// <summary>
		/// The channel domains always use the one-to-sixty-four style, the same style for which the
		/// GPI builder creates inputs.
		/// </summary>
		public PartitionTypeDirectoryManager(Slot slot, int gpiNumber)
			: base((IProvidesChannelDomains)new GpiChannelDomainsBuilder(slot, gpiNumber, IoStyle.OneToSixtyFour)) {
		}
	}
}
