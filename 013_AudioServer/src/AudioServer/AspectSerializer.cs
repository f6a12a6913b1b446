/*
 * Switch assigner that lets the base class compute the action's result and then calls the owner's
 * HideXmlFile when that result turns the switch on from an off state.
 */
using PRIRORA.AudioServer.Common;
using PRIRORA.CmdInterp;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class AspectSerializer : SwitchGenericAssignerFunction
    {
        private readonly MenuItemStream owner;

        public AspectSerializer(string name,
            AssignerRegularity regularity, int channel, int index,
            string[] legends, SymbolInvoker function, MenuItemStream owner)
            : base(name,
                regularity, channel, index,
                legends, function)
        {
            this.owner = owner;
        }

        public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue,
            ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawInputVal, out bool ignoreAction)
        {
            var processedValue = base.AssignerAction(currentDisplayValue, currentUngroupedValue, linkedRawInputVal, out ignoreAction);

            // A value that is not a BoolValueEventArgs counts as false, both here and for the
            // processed result on the next line.
            var rawInput = currentUngroupedValue is BoolValueEventArgs && (currentUngroupedValue as BoolValueEventArgs).BoolValue;
            var outputValue = processedValue is BoolValueEventArgs && (processedValue as BoolValueEventArgs).BoolValue;

            // This fires only on an off-to-on change that is not ignored: an ungrouped false with
            // a true result calls HideXmlFile, while true to true, true to false or any ignored
            // action does not.
            if (!ignoreAction && !rawInput && outputValue)
            {
                owner.HideXmlFile();
            }

            return processedValue;
        }
    }
}
