using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.Snmp
{
	/// <summary>
	/// A text SNMP setting (user name, privacy or authentication pass phrase) held in console
	/// storage; the front panel's settings GUI sets it and its SNMP credentials transfer reads it.
	/// </summary>
	public class SnmpTextGenericFunction : TextGenericFunction
	{
		public SnmpTextGenericFunction(string name, AssignerRegularity regularity, int regular, int index,
			string initialText, string[] legends)
			: base(new TextValueEventArgs(initialText), false)
		{
			SetFunctions(new TextGenericAssignerFunction(name, regularity, regular, index, legends, this),
				new ConsoleStorageGenericStorage(this), new NoGenericGrouping(this));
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
