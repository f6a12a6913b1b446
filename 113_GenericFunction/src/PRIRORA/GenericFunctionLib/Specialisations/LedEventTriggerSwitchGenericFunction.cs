/*
 * A trigger switch that runs a caller-supplied action whenever TriggerInput is invoked. The
 * pressed and released LED statuses default to On and Dim and are passed to the base class. The
 * name-based constructor only builds a FunctionId and delegates.
 */
using System;

using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib.Specialisations
{
    public class LedEventTriggerSwitchGenericFunction : TriggerSwitchGenericFunction
    {
        private readonly Action trigger;

        public LedEventTriggerSwitchGenericFunction(string name, AssignerRegularity regularity, int regular, int index, string[] legends, Action triggerAction, LedStatus pressedLedStatus = LedStatus.On, LedStatus releasedLedStatus = LedStatus.Dim)
            : this(new FunctionId(name, regularity, regular, index), legends, triggerAction, pressedLedStatus, releasedLedStatus)
        {

        }

        public LedEventTriggerSwitchGenericFunction(FunctionId functionId, string[] legends, Action triggerAction, LedStatus pressedLedStatus = LedStatus.On, LedStatus releasedLedStatus = LedStatus.Dim)
            : base(functionId, legends, pressedLedStatus, releasedLedStatus)
        {
            trigger = triggerAction;
        }

        /// <summary>
        /// Sealed so that subclasses cannot change what a trigger does; it only invokes the stored
        /// action.
        /// </summary>
        protected internal sealed override void TriggerInput()
        {
            trigger();
        }

    }
}
