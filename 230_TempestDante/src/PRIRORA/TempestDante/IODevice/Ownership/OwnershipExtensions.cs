using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.Ownership
{
	/// <summary>
	/// Extension methods that retrieve the ownership contexts of a host's Dante device IO.
	/// </summary>
	public static class OwnershipExtensions
	{
		/// <summary>
		/// Yields one entry per ownable IO item, possibly null; callers filter nulls.
		/// </summary>
		public static IEnumerable<IOwnershipContext> ChannelOwnershipContexts(this IHostsDanteDeviceIO deviceIOHost)
		{
			return deviceIOHost.DanteDeviceIO.OfType<IOwnable>().Select(ownable => ownable.OwnershipContext);
		}

		/// <summary>
		/// Builds the enforcer of a device IO's own ownership: the IO's domains are the subject, and its
		/// parameters are looked up by id.
		/// </summary>
		public static LocalOwnershipEnforcer<TParameterId> BuildLocalOwnershipEnforcer<TParameterId>(this DanteDeviceIO<TParameterId> deviceIO)
			where TParameterId : struct
		{
			return new LocalOwnershipEnforcer<TParameterId>(
				new OwnershipContext<TParameterId>(deviceIO.NetDomains, deviceIO.GetDeviceParameter<PRIRORA.IODevice.Parameter.DeviceParameter>));
		}

		/// <summary>
		/// Builds the enforcer of a device driver's own ownership: its parameters are looked up by id;
		/// it has no subject domains of its own, since its IO carry theirs.
		/// </summary>
		public static LocalOwnershipEnforcer<TParameterId> BuildLocalOwnershipEnforcer<TParameterId>(this DanteDeviceDriver<TParameterId> deviceDriver)
			where TParameterId : struct
		{
			return new LocalOwnershipEnforcer<TParameterId>(
				new OwnershipContext<TParameterId>(Enumerable.Empty<PRIRORA.SolraLor.Domains.Domain>(), deviceDriver.GetDeviceParameter<PRIRORA.IODevice.Parameter.DeviceParameter>));
		}
	}
}
