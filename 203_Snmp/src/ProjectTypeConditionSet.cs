/*
 * Serves a read-only SNMP integer at the given OID, updated from display change events of the
 * given control: 1 when no lit LED is reported, 2 for a lit green LED, 3 for a lit LED of any
 * other colour.
 */
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Pipeline;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.Snmp
{
    internal sealed class ProjectTypeConditionSet : ScalarObject
    {
        private int current = 1;

        public ProjectTypeConditionSet(ControlId instance, string pinState)
          : base(new ObjectIdentifier(pinState))
        {
            new EventAssignerControl(instance).DisplayChanged += PublishAssistant;
        }

        private void PublishAssistant(object state, ValueEventArgs derivative)
        {
            LedValueEventArgs led = derivative as LedValueEventArgs;
            // Events that are not LED events also reset the value to 1.
            if (led == null || led.LedStatus != LedStatus.On)
            {
                current = 1; // Unknown
                return;
            }

            current = led.MainColour == LedColourType.Green ? 2 : 3;
        }

        public override ISnmpData Data
        {
            get
            {
                return new Integer32(current);
            }
            set
            {
                // SET requests always fail, so managers can only read this value.
                throw new AccessFailureException();
            }
        }
    }
}
