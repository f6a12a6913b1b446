/*
 * Holds the boolean that switches SNMP on, with a default of false. It is wired to a switch
 * assigner function, a console storage and no grouping, and each of these is given this instance.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestUtils;

namespace PRIRORA.Snmp
{
	internal class SnmpEnabledFunction : BoolGenericFunction
	{
		private static readonly BoolValueEventArgs defaultValue = new BoolValueEventArgs(false);
		private static readonly string[] displayNames = { "Enbl", "Snmp Enabled" };

		public SnmpEnabledFunction(string name, AssignerRegularity regularity,
			int index, int subIndex) : base(defaultValue, false)
		{
			SetFunctions(new SwitchGenericAssignerFunction(name, regularity, index,
				subIndex, displayNames, this), new ConsoleStorageGenericStorage(this),
				new NoGenericGrouping(this));

			// Without SNMP support the value is forced to false and the switch is marked invalid.
			// The cast requires GenericAssignerFunction to be a DisableableAssignerFunction.
			if (!ProcessUtil.SupportsSnmp)
			{
				SetValue(BoolValueEventArgs.False, false);
				((DisableableAssignerFunction)GenericAssignerFunction).SetValidity(false);
			}
		}

		protected override void UpdateHardware()
		{
			// Do nothing
		}
	}
}
