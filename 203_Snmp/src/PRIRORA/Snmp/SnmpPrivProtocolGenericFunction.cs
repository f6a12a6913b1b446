using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.Snmp
{
	/// <summary>
	/// The SNMP privacy protocol setting, held in console storage like
	/// <see cref="SnmpAuthProtocolGenericFunction"/>; the front panel's settings GUI sets it and its
	/// SNMP credentials transfer reads it.
	/// </summary>
	public class SnmpPrivProtocolGenericFunction : EnumGenericFunction<SnmpPrivacyProtocol>
	{
		public SnmpPrivProtocolGenericFunction(string name, AssignerRegularity regularity, int regular, int index,
			SnmpPrivacyProtocol initialValue, string[] legends)
			: base(EnumValueEventArgs<SnmpPrivacyProtocol>.GetEnumValueEventArgs(initialValue), null, false)
		{
			SetFunctions(new EnumGenericAssignerFunction<SnmpPrivacyProtocol>(name, regularity, regular, index, legends, this,
				DisplayAs.DisplayAsEnum), new ConsoleStorageGenericStorage(this), new NoGenericGrouping(this));
		}

		public void ForceLoad()
		{
			(GenericStorage as ConsoleStorageGenericStorage)?.ForceLoad();
		}

		protected override void UpdateHardware()
		{
		}
	}
}
