/*
 * Read-only LED function for the hibernation-enabled state; it starts unavailable with no colour
 * and registers three legend strings for display.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.RalneRen
{
	internal class HibernationEnabledLed : ReadonlyLedAssignerFunction
	{
		public HibernationEnabledLed(string name, AssignerRegularity regularity, int id, int index) : base(name, regularity, id, index, LedStatus.Unavailable, null, LedColourType.None)
		{
			base.AddLegends(new string[]
			{
				"Hibr",
				"HibEnb",
				"Hibernation Enabled"
			});
		}
	}
}
