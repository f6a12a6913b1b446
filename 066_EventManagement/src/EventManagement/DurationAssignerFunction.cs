/*
 * Assigner function for the event manager that passes DisplayAs.HmsDuration to its base so its
 * value is shown as a duration; its Input override has an empty body, so incoming values trigger
 * nothing here.
 */
using PRIRORA.AssignerLib;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;

namespace EventManagement
{
  internal class DurationAssignerFunction : EventManagerAssignerFunction
  {
    public DurationAssignerFunction(string internalName, AssignerRegularity targetReg, int target, int controlNum, EventManager eventManager)
      : base(internalName, targetReg, target, controlNum, DisplayAs.HmsDuration, eventManager)
    {
    }

    protected override void Input(ValueEventArgs e)
    {
    }
  }
}
