/*
 * Holds a shared named trace source, and defines an assigner function that casts generic input
 * values to T and raises them to subscribers.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.Assigner
{
    internal static class EnumToSwitchTrace
    {
        private static readonly SeverityTraceSource source = new SeverityTraceSource("EnumToSwitch");
        public static SeverityTraceSource Source => source;
    }

    internal class GenericAssignerFunction<T> : AssignerFunction
    {
        public GenericAssignerFunction(string name, int control, AssignerRegularity regularity, int function)
        : base(name, regularity, control, function, DisplayAs.Default, null, InputValidity.None, OutputValidity.None, DisplayUnits.None, LedColourType.None, true)
        {
        }
        public event Action<T> ValueInput;
        protected internal override void Input(ValueEventArgs e)
        {
            // Inputs of any other event type are ignored and raise nothing.
            var args = e as GenericValueEventArgs;
            if (args != null)
            {
                // The cast throws if the carried value is not a T; with no subscribers nothing is
                // raised.
                ValueInput?.Invoke((T)args.Value);
            }
        }
    }
}
