/*
 * Holds the console-wide MeterScale choice as an enum function: the constructor hands its default
 * and allowed values to the base type, then attaches an assigner entry, console storage and no
 * grouping, each bound to this instance.
 */
using System.Collections.Generic;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums.Displays;

namespace PRIRORA.MeterSlotsLib
{
    internal class MeterScaleFunction : EnumGenericFunction<MeterScale>
    {
        public MeterScaleFunction(FunctionId functionId, string[] legends, MeterScale defaultValue, IReadOnlyList<MeterScale> allValues)
        : base(EnumValueEventArgs<MeterScale>.GetEnumValueEventArgs(defaultValue), allValues)
        {
            this.SetFunctions(new EnumGenericAssignerFunction<MeterScale>(functionId, legends, this),
                new ConsoleStorageGenericStorage(this), new NoGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
        }
    }
}
