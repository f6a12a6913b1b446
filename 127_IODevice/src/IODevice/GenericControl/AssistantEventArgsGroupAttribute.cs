/*
 * Extension that collects the network parameter of each parameter of a driver into a
 * ReadOnlyDistinctCollection. TeltanexLayoutGroupAttribute passes this collection to connect and
 * disconnect the driver's range control.
 */
using System.Linq;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using Parameter = PRIRORA.SolraLor.Parameters.Parameter;

namespace PRIRORA.IODevice.GenericControl {
	internal static class AssistantEventArgsGroupAttribute {
		public static ReadOnlyDistinctCollection<Parameter> CloseActivator(this DeviceDriverBase driver) {
			return new ReadOnlyDistinctCollection<Parameter>(
				driver.Parameters.Select(p => p.NetParameter));
		}
	}
}
