/*
 * Defines a real-valued function from 0 to 100 that appears on a knob as a percentage. It is saved
 * with the show file as a miscellaneous item and is not grouped.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.Shared.Functions
{
    public class DefaultBrightnessFunction : RealGenericFunction
    {
        public DefaultBrightnessFunction(string name, AssignerRegularity regularity, int regular, int index,
            RealValueEventArgs initValue, string[] legends=null)
            : base(initValue, 0, 100, double.NaN, double.NaN,false)
        {
            // Uses the single default legend when legends is null. Storage is show-file based,
            // unlike the console storage used by the contrast function.
            SetFunctions(
                new KnobGenericAssignerFunction(name, regularity, regular, index, DisplayAs.DisplayAsPercent,
                    legends ?? defaultLegends, this),
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Misc),
                new NoGenericGrouping(this));
        }

        private static readonly string[] defaultLegends = {"DBrt"};

        /// <summary>
        /// A change of value causes no hardware action here.
        /// </summary>
        protected override void UpdateHardware()
        {
            
        }
    }
}
