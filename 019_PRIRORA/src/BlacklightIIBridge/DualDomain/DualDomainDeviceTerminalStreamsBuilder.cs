using System;
using PRIRORA.DualDomainRouting;
using PRIRORA.SolraLor.Connections;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;

namespace BlacklightIIBridge.DualDomain
{
	/// <summary>
	/// Tempest Dante Device Driver <see cref="DeviceTerminalStreamsBuilder"/> implementation.
	/// </summary>
	internal sealed class DualDomainDeviceTerminalStreamsBuilder : DeviceTerminalStreamsBuilder
	{
		/// <summary>
		/// Every dual domain device's streams are built on this fixed terminal number of its host.
		/// </summary>
		private const short controlTerminalNumber = 1;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="DualDomainDeviceTerminalStreamsBuilder"/> class.
		/// </summary>
		/// <param name="danteDeviceDriver">
		/// A reference to the dante device driver.
		/// </param>
		/// <param name="dualDomainDeviceConfiguration">
		/// A reference to the <see cref="ISpecifiesDualDomainDevice"/> instance.
		/// </param>
		public DualDomainDeviceTerminalStreamsBuilder(DanteDeviceDriver danteDeviceDriver, ISpecifiesDualDomainDevice dualDomainDeviceConfiguration) :
			base(danteDeviceDriver, SelectTerminal(danteDeviceDriver), dualDomainDeviceConfiguration)
		{
			// The assert runs after the base constructor, so a null configuration has already been
			// handed to the base before it is caught here.
			PriroraAssert.Assert(dualDomainDeviceConfiguration != null);
		}

		/// <summary>
		/// Selects the terminal.
		/// </summary>
		/// <param name="danteDeviceDriver">
		/// The dante device driver.
		/// </param>
		/// <returns>
		/// A reference to the <see cref="Terminal"/> instance.
		/// </returns>
		private static Terminal SelectTerminal(DanteDeviceDriver danteDeviceDriver)
		{
			// A null driver and a driver without a host both end in the same ArgumentException,
			// raised before the base constructor runs.
			var host = danteDeviceDriver?.NetHost;
			if (host == null)
				throw new ArgumentException(@"Device has no Host domain", nameof(danteDeviceDriver));

			// The terminal combines the host's ID with the fixed control terminal number, so all
			// streams for this device share one terminal.
			return new Terminal(host.Address.HostID, controlTerminalNumber);
		}
	}
}
