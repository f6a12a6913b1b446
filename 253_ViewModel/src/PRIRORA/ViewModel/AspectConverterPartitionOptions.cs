/*
 * Supplies one front-panel menu node: a soft key labelled "MIDI Event Reset" whose function name
 * is the string "MidiReset", produced by nameof.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;

namespace PRIRORA.ViewModel
{
    internal class AspectConverterPartitionOptions : FileAttributePartitionOptions
    {
        public AspectConverterPartitionOptions()
        {
        }

        public MenuListNode DisableVector()
        {
            return new FunctionMenuListNode(new SoftKeyFunctionMenuItem("MIDI Event Reset", nameof(MidiReset)));
        }
    }
}
