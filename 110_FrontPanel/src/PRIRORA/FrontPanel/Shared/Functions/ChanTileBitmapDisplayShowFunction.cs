/*
 * Holds the channel tile path-label LCD display mode as an enum generic function whose value is
 * shown as a string, stored in the show file as a Misc item and not grouped. Legends default to
 * "Show" and "Show Mode", and UpdateHardware does nothing.
 */
using PRIRORA.NetworkTypes;

using PRIRORA.GenericFunctionLib;

namespace PRIRORA.FrontPanel.Shared.Functions
{
    public class ChanTileBitmapDisplayShowFunction : EnumGenericFunction<PathLabelLcd>
    {
        public ChanTileBitmapDisplayShowFunction(
            string name,
            AssignerRegularity regularity,
            int regular,
            int index,
            EnumValueEventArgs<PathLabelLcd> initValue,
            string[] legends = null)
            : base(initValue)
        {
            SetFunctions(new EnumGenericAssignerFunction<PathLabelLcd>(
                    name,
                    regularity,
                    regular,
                    index,
                    legends ?? new[] {"Show", "Show Mode"},
                    this,
                    DisplayAs.DisplayAsString
                ),
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Misc),
                new NoGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
        }
    }
}
