/*
 * Defines an on/off switch function that starts false and has three legends. It is saved in the
 * show file as a miscellaneous item and is not grouped.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;

namespace PRIRORA.FrontPanel.Shared.Functions
{
    public class ScreenFollowSelectStateFunction : BoolGenericFunction
    {
        public ScreenFollowSelectStateFunction(string name, AssignerRegularity regularity, int regular, int index)
            : base(defaultValue, false)
        {
            SetFunctions(
                new SwitchGenericAssignerFunction(name, regularity, regular, index,
                    new[] {"ScrF", "ScrFlw", "Screen Follow"}, this),
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Misc),
                new NoGenericGrouping(this));
        }
        private static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.False;

        /// <summary>
        /// A change of value causes no hardware action here.
        /// </summary>
        protected override void UpdateHardware()
        {
        }
    }
}
