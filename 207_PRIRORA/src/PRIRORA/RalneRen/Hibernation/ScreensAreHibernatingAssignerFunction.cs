/*
 * Drives a read-only LED that is lit only when hibernate-on-timeout is enabled and the latest
 * state is Full. There are two inputs: the HibernateScreensOnTimeout LED, received through an
 * event control, and SetHibernation calls from HibernationApplicator. Each input updates its own
 * field and then recomputes the LED from both fields.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.RalneRen.Hibernation
{
    public class ScreensAreHibernatingAssignerFunction : ReadonlyLedAssignerFunction, IHibernates
    {
        private bool hibernateOnTimeout;
        private HibernationState hibernationState;

        public ScreensAreHibernatingAssignerFunction(string name, AssignerRegularity regularity, int regular, int index)
            : base(name, regularity, regular, index) 
        {
            var eventEnum = new EventAssignerControl("ScreensAreHibernating.ShouldHibernateCtrl", AssignerRegularity.PerConsole, 0, 0);
            eventEnum.DisplayChanged += DisplayChangedEvent;
            Assigner.TheAssigner.AssignById(eventEnum, new NetworkFunctionId("HibernateScreensOnTimeout", AssignerRegularity.PerConsole, 0, 0, location: AssignerFunctionLocation.ControlSurface));
        }

        void DisplayChangedEvent(object sender, ValueEventArgs e)
        {
            // Arguments that are not LED values are ignored and keep the previous flag.
            if (!(e is LedValueEventArgs ledValueEvent))
            {
                return;
            }

            // Any status other than Off counts as enabled.
            hibernateOnTimeout = ledValueEvent.LedStatus != LedStatus.Off;
            RefreshHibernationState();
        }

        void IHibernates.SetHibernation(HibernationState newState)
        {
            hibernationState = newState;
            RefreshHibernationState();
        }

        private void RefreshHibernationState()
        {
            if (!hibernateOnTimeout)
            {
                SendToDisplays(LedValueEventArgs.Off);
                return;
            }

            // A state of None or Partial leaves the LED off; only Full lights it.
            SendToDisplays(hibernationState == HibernationState.Full ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }
    }
}
