/*
 * An assigner function that passes incoming values to subscribers as typed values: Input raises
 * changed only for GenericValueEventArgs.
 */
using System;

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib
{
    internal class MenuContext<TValueType> : AssignerFunction
    {
        public MenuContext(string caption, int nodeId, AssignerRegularity regularity, int regular)
            : base(caption, regularity, nodeId, regular, default(DisplayAs), null, InputValidity.Always, OutputValidity.Always, DisplayUnits.None, default(LedColourType), true)
        {
        }

        public event Action<TValueType> changed;

        protected internal override void Input(ValueEventArgs e)
        {
            if (e is GenericValueEventArgs gvea)
            {
                // The cast throws if the value is not a TValueType, and nothing is raised when
                // there are no subscribers.
                changed?.Invoke((TValueType)gvea.Value);
            }
        }
    }
}
