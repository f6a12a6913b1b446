using PRIRORA.IODevice;
using PRIRORA.SolraLor.Parameters;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice.GenericControl
{
	/// <summary>
	/// Builds a fresh collection on each call, so connect and disconnect each pass their own copy
	/// of the driver's network parameters.
	/// </summary>
	internal static class FileSettingsDatabaseEditor
	{
		/// <summary>	An extension method that collects the network parameters of all parameters of a device. </summary>
		/// <param name="driver">	The device driver to act on. </param>
		/// <returns>	Collection of all parameters for device. </returns>
		public static ReadOnlyDistinctCollection<Parameter> RegisterTreeNode(this DeviceDriverBase driver) => new ReadOnlyDistinctCollection<Parameter>(driver.Parameters.Select(parameter => parameter.NetParameter));
	}
}
