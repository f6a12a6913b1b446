/*
 * An abstract momentary trigger that starts at SwitchValueEventArgs.NotSet. It installs a
 * TriggerSwitchGenericAssignerFunction with pressed and released LED statuses, plus no storage and
 * no grouping. Subclasses supply TriggerInput, and UpdateHardware is sealed as a no-op.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    public abstract class TriggerSwitchGenericFunction : GenericFunction
    {
        protected TriggerSwitchGenericFunction(FunctionId functionId, string[] legends, LedStatus pressedLedStatus = LedStatus.On, LedStatus releasedLedStatus = LedStatus.Dim)
            : base(SwitchValueEventArgs.NotSet, false)
        {
            SetFunctions(new TriggerSwitchGenericAssignerFunction(functionId, legends, this, pressedLedStatus, releasedLedStatus),
                         new NoGenericStorage(this),
                         new NoGenericGrouping(this));
        }

        protected TriggerSwitchGenericFunction(string name, AssignerRegularity regularity, int regular, int index, string[] legends, LedStatus pressedLedStatus = LedStatus.On, LedStatus releasedLedStatus = LedStatus.Dim)
            : this(new FunctionId(name, regularity, regular, index), legends, pressedLedStatus, releasedLedStatus)
        {

        }

        /// <summary>
        /// Uses as, so it yields null rather than throwing if the assigner function is of another
        /// type.
        /// </summary>
        public TriggerSwitchGenericAssignerFunction TriggerSwitchGenericAssignerFunction => GenericAssignerFunction as TriggerSwitchGenericAssignerFunction;

        protected sealed override void UpdateHardware()
        {
            // nothing to be done
        }

        protected internal abstract void TriggerInput();
    }
}
