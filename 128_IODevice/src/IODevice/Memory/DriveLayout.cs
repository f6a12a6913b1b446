using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice.Memory
{
	/// <summary>Device layout extensions class</summary>
	public static class DriveLayout
	{
		/// <summary>
		///   Deploys the command.
		/// </summary>
		/// <param name="devices"> The devices. </param>
		/// <param name="connector"> The connector. </param>
		/// <param name="daisyChain"> The daisy chain. </param>
		/// <returns> </returns>
		public static ToolboxScope DeployCommand(this IEnumerable<ResourceType> devices, int connector, int daisyChain)
		{
			// Matches the connector first, then the first device that accepts the daisy-chain
			// index; the result is null when none matches.
			return devices.Where(device => device.DisableConfig == connector)
				.OfType<ToolboxScope>()
				.FirstOrDefault(device => device.DeployServer((uint)daisyChain));
		}
	}
}
