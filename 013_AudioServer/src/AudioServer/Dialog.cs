/*
 * A boolean function that starts out false and, whenever its hardware update runs, only tells the
 * given logical function interface that the user invoked it, without passing its value on. It is
 * wired with a switch assigner showing dim legends, no storage, and relative master/slave
 * grouping.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class Dialog : BoolGenericFunction
    {
        private static readonly BoolValueEventArgs initialValue = BoolValueEventArgs.False;
        private readonly LogicalFunctionInterface logicalFunctionInterface;

        public Dialog(string name, AssignerRegularity regular, int instance,
                                        int index, LogicalFunctionInterface logicalFunction)
            : base(initialValue, false)
        {
            SetFunctions(
                    new SwitchGenericAssignerFunction(name, regular, instance, index, StandardLegends.DimLegends, this),
                    new NoGenericStorage(this),
                    new BoolRelativeMasterSlaveGenericGrouping(this)
                );
            logicalFunctionInterface = logicalFunction;
        }

        protected override void UpdateHardware()
        {
            logicalFunctionInterface.OnUserInvocation();
        }
    }
}
