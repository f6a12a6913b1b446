using PRIRORA.NetworkTypes;

namespace PRIRORA.RalneRen
{
	/// <summary>
	/// Read-only LED function showing whether hibernation is enabled.
	/// </summary>
	internal class IconAttributeConditionSet : PRIRORA.AssignerLib.ReadonlyLedAssignerFunction
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public IconAttributeConditionSet(string name, AssignerRegularity regularity, int nextHandler, int nextMessage)
			: base(name, regularity, nextHandler, nextMessage, LedStatus.PrimaryColourNeedValue)
		{
			// Three legends for the same LED, given from shortest to longest.
			AddLegends(new[] { "Hibr", "HibEnb", "Hibernation Enabled" });
		}
	}
}
