/*
 * Defines an assigner function displayed as Select, built from the given name, regularity and
 * numbers, whose Input override ignores every incoming value.
 */
using System.Linq;
using PRIRORA.EventManagement;

namespace EventManagement
{
	class FaderStopEventSourceHost : EventManagerAssignerFunction
	{
		public FaderStopEventSourceHost(string name, PRIRORA.NetworkTypes.AssignerRegularity regularity,
			int index, int miniId, EventManager owner)
			: base(name, regularity, index, miniId,
			PRIRORA.NetworkTypes.DisplayAs.Select, owner)
	    {
	    }
        protected override void Input(PRIRORA.NetworkTypes.ValueEventArgs e)
        {
        }
    }
}
