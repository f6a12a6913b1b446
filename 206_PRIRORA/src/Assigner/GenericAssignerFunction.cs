/*
 * Receives assigner input and, when it carries a generic value, hands that value to ValueReceived
 * subscribers as type T; the constructor passes regularity before id to the base.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using System;

namespace PRIRORA.Assigner
{
    internal class GenericAssignerFunction<T> : AssignerFunction
    {
        public GenericAssignerFunction(string name, int id, AssignerRegularity regularity, int index) : base(name, regularity, id, index, DisplayAs.Number, null, InputValidity.Disabled, OutputValidity.Disabled, DisplayUnits.Coefficient, LedColourType.Red, true)
        {
        }

        public event Action<T> ValueReceived;

        protected internal override void Input(ValueEventArgs e)
        {
            GenericValueEventArgs args = e as GenericValueEventArgs;
            // Input of any other event type, or with no subscribers, is ignored.
            if (args != null && ValueReceived != null)
            {
                // The cast throws InvalidCastException if Value is not a T.
                ValueReceived((T)args.Value);
            }
        }
    }
}
