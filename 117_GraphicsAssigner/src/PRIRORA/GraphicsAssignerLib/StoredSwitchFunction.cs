/*
 * Builds a boolean generic function from three parts: a switch front end that receives requests,
 * show-file storage under the Misc item type, and no grouping. It starts from the given initial
 * value.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GraphicsAssignerLib
{
    /// <summary>
    /// A bool generic function
    /// which receives switch requests
    /// and stores them in the show file.
    /// </summary>
    public class StoredSwitchFunction : BoolGenericFunction
    {
        public StoredSwitchFunction(
            string name,
            AssignerRegularity regularity,
            int regular,
            int index,
            string[] legends,
            bool initValue)
            : base(
            BoolValueEventArgs.GetBoolValueEventArgs(initValue),
            false)
        {
            // Each of the three parts is given this instance.
            SetFunctions(
                new SwitchGenericAssignerFunction(
                    name,
                    regularity,
                    regular,
                	index,
                    legends,
                    this),
                new ShowfileStorageGenericStorage(
                    this, GenericStorageProjectItemType.Misc),
                new NoGenericGrouping(
                    this));
        }

        /// <summary>
        /// In this single-legend overload, regular comes before regularity. The values are
        /// reordered when forwarded, so callers must mind the argument order.
        /// </summary>
        public StoredSwitchFunction(
            string name,
            int regular,
            AssignerRegularity regularity,
            int index,
            string legend,
            bool initValue) : this(name, regularity, regular, index, new string[] { legend }, initValue)
        {
        }

        /// <summary>
        /// Left empty, so a change of value drives no hardware from this class.
        /// </summary>
        protected override void UpdateHardware()
        {
        }

    }
}
