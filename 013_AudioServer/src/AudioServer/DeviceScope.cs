/*
 * Gives enum functions a shared constructor for values picked straight from a list. It builds the
 * enum assigner from the supplied legends, then chooses the grouping from the regularity and the
 * storage from isUnsupported. All three parts are installed with SetFunctions. Derived classes
 * supply the legends, the initial value and, if they want, a narrower set of valid values.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// Base for an enum function selected directly from a list of values.
    /// <para/>
    /// Unsupported functions accept unsupported input and are not stored in the show file.
    /// </summary>
    /// <typeparam name="TEnum">The enum type defining the selectable values.</typeparam>
    internal abstract class DeviceScope<TEnum> : EnumGenericFunction<TEnum>
        where TEnum : struct, System.Enum
    {

        /// <summary>
        /// Protected, so only derived classes build it. A null validValues, the default, is passed
        /// to the base unchanged.
        /// </summary>
        protected DeviceScope(string name,
                              AssignerRegularity regularity,
                              int regular,
                              int index,
                              string[] legends,
                              TEnum initialValue,
                              bool isUnsupported,
                              IEnumerable<TEnum> validValues = null)
            : base(EnumValueEventArgs<TEnum>.GetEnumValueEventArgs(initialValue), validValues)
        {
            EnumGenericAssignerFunction<TEnum> assignerFunction = new EnumGenericAssignerFunction<TEnum>(name, regularity,
                 regular, index, legends, this, DisplayAs.DisplayAsEnum);
            GenericGrouping grouping;
            // Non-slave regularities get no grouping. Slave regularities link to their master.
            if (!AssignerRegularityHelper.IsSlaveRegularity(regularity))
            {
                grouping = new PRIRORA.GenericFunctionLib.NoGroupingMasterSlaveGenericGrouping(this);
            }
            else
            {
                grouping = new LinkToMasterSlaveGenericGrouping(this);
            }
            GenericStorage storage;
            // Supported functions are stored in the show file as Misc items. Unsupported ones get
            // NoGenericStorage, so they are never written to the show file.
            if (!isUnsupported)
            {
                storage = new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Misc);

            }
            else
            {
                storage = new NoGenericStorage(this);
            }
            SetFunctions(assignerFunction, storage, grouping);
            // Input validity is forced only after SetFunctions has installed the assigner, and
            // only for unsupported functions. Supported ones keep whatever validity the assigner
            // reports.
            if (isUnsupported)
            {
                assignerFunction.SetInputValidity(InputValidity.InputValid);
            }
        }




    }
}
