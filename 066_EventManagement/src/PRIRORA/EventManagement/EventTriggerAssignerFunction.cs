/*
 * A switch assigner function that turns every display input into a Triggered event, passing the
 * input value as the event args, with legends built from its Regular number.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.EventManagement
{
    public class EventTriggerAssignerFunction : AssignerFunction
    {
        #region Constructors

        public EventTriggerAssignerFunction(string name, AssignerRegularity regularity, int regular, int index)
            : base(name, regularity, regular, index, DisplayAs.DisplayAsSwitch, LedValueEventArgs.Off,
                InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
        {
            ResetLegends();
        }
        #endregion

        #region Events

        public event EventHandler Triggered;

        #endregion

        #region member functions
        public void ResetLegends()
        {
            // Three legends of increasing length; for example, Regular 2 gives Evt2, Event 2 and
            // Trigger Event 2.
            ReplaceLegends(new[] {"Evt" + Regular, "Event " + Regular,"Trigger Event " + Regular}, true);
        }

        protected override void Input(ValueEventArgs e)
        {
            RaiseTriggered(e);
        }

        private void RaiseTriggered(ValueEventArgs data)
        {
            // The handler is read once into a local, so a subscriber removed between the check and
            // the call cannot cause a null invocation.
            var e = Triggered;
            e?.Invoke(this, data);
        }
        #endregion
    }
}
