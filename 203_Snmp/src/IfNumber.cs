using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Pipeline;

namespace PRIRORA.Snmp
{
	/// <summary>
	/// Number of network interfaces (ifNumber), counted on every request.
	/// </summary>
	internal sealed class IfNumber : ScalarObject
	{
		public IfNumber() : base("1.3.6.1.2.1.2.1.0")
		{
		}

		public override ISnmpData Data
		{
			get
			{
				return new Integer32(System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces().Length);
			}

			set
			{
				throw new AccessFailureException();
			}
		}
	}
}
