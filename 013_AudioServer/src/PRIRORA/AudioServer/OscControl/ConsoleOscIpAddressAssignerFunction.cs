/*
 * A read-only string assigner function whose TrySendValue passes a string to SendValue only if
 * IpAddressUtils accepts it as an IPv4 address or host name. Any other string calls
 * PriroraAssert.Fail instead of sending.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.OscControl
{
	public class ConsoleOscIpAddressAssignerFunction : ReadonlyStringAssignerFunction
	{
		public ConsoleOscIpAddressAssignerFunction(
			string name,
			AssignerRegularity regularity,
			int regular,
			int index,
			string initialString,
			string[] legends = null
		) : base(name, regularity, regular, index, initialString, legends)
		{
		}

		public void TrySendValue(string ipAddress)
		{
			if (IpAddressUtils.ValidIpv4OrHostNameString(ipAddress))
				base.SendValue(ipAddress);
			else
				PriroraAssert.Fail("Invalid IP address/host name string");
		}
	}
}
