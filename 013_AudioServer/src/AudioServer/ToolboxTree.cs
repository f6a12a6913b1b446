/*
 * A boolean switch assigner that defaults to false and is labelled "Rev" and "LR Reverse". It is
 * wired with NoGenericStorage and no grouping. Each time the base calls UpdateHardware, FormatStub
 * is called on the BitmapInfo target without passing the switch state.
 */
using AudioServer;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class ToolboxTree : BoolGenericFunction
    {
        private readonly BitmapInfo processing;
        private static readonly BoolValueEventArgs defaultArgs = BoolValueEventArgs.False;

        public ToolboxTree(string assignerName, AssignerRegularity regularity, int assignerGroup, int assignerIndex, BitmapInfo target) : base(defaultArgs, false)
        {
            processing = target;
            SetFunctions(new SwitchGenericAssignerFunction(assignerName, regularity, assignerGroup, assignerIndex, legends, this), new NoGenericStorage(this), new NoGenericGrouping(this));
        }

        private static readonly string[] legends = new[] {"Rev", "LR Reverse"};

        protected override void UpdateHardware()
        {
            processing.FormatStub();
        }
    }
}
