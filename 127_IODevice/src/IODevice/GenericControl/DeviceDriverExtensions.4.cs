/*
 * Collects the NetParameter of each driver parameter into a ReadOnlyDistinctCollection, which
 * DeviceControlTree uses to connect and disconnect them.
 */
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice.GenericControl
{
	internal static class DeviceDriverExtensions
	{
		public static ReadOnlyDistinctCollection<Parameter> SelectNetParameters(this DeviceDriverBase driver)
		{
			return new ReadOnlyDistinctCollection<Parameter>(driver.Parameters.Select(parameter => parameter.NetParameter));
		}
	}
}
