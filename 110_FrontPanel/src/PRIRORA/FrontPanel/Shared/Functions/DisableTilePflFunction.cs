/*
 * Defines an on/off switch function that starts false and has three fixed legends. It is saved in
 * the show file as a miscellaneous item and is not grouped, and its hardware update does nothing.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;

namespace PRIRORA.FrontPanel.Shared.Functions
{
    public class DisableTilePflFunction : BoolGenericFunction
    {
        public DisableTilePflFunction(string name, AssignerRegularity regularity, int regular, int index)
            : base(BoolValueEventArgs.False, false)
        {
            // The constructor takes no legends argument, so the caller cannot change these
            // legends.
            SetFunctions(
                new SwitchGenericAssignerFunction(name, regularity, regular, index,
                    new[] {"DPFL", "DisPFL", "Disable Tile PFL Switches"}, this),
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Misc),
                new NoGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
        }
    }
}
