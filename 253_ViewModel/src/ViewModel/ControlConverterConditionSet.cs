using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;

namespace ViewModel
{
    /// <summary>
    /// condition processes for managing control converter assignments
    /// </summary>
    internal class ControlConverterConditionSet : FunctionCollectionConditionSet
    {
        /// <summary>
        /// ctor
        /// </summary>
        public ControlConverterConditionSet()
            : base()
        {
        }

        /// <summary>
        /// extracts the MIDI reset function
        /// </summary>
        /// <returns></returns>
        public MenuListNode ExtractActivator()
        {
            // A new node is created on every call, and none is cached.
            return new FunctionMenuListNode(new SoftKeyFunctionMenuItem("MIDI Event Reset", "MidiReset", AssignerRegularity.Fixed, 0, 0, AssignerFunctionLocation.SoftKeyFunction));
        }
    }
}
