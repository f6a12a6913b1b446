using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// A simple implementation of an Enum GenericFunction with master/slave grouping and optional showfile storage.
    /// </summary>
    /// <typeparam name="T">The enum type applied to this function.</typeparam>
    internal abstract class ActionResolver<T> : PRIRORA.GenericFunctionLib.EnumGenericFunction<T>
        where T : struct
    {
        /// <summary>
        /// A constructor for functions with a "standard" setting space.
        /// </summary>
        /// <param name="name">The setting name.</param>
        /// <param name="regularity">The regularity of the setting</param>
        /// <param name="device">The device of the setting</param>
        /// <param name="base1Index">The index of the function created for this setting.</param>
        /// <param name="legends">Legends attached to the function.</param>
        /// <param name="defaultOption">The initial value of this setting.</param>
        /// <param name="wrapperLength">true if this setting is slave-only; false otherwise.</param>
        /// <param name="controllerBus">The set of valid options for this function.  If null, all enum values are used.</param>
        protected ActionResolver(string name, PRIRORA.NetworkTypes.AssignerRegularity regularity, int device, int base1Index, string[] legends, T defaultOption, bool wrapperLength, IEnumerable<T> controllerBus = null)
            :
            base(new EnumValueEventArgs<T>(defaultOption), controllerBus, false)
        {
            var genericAssignerFunction = new PRIRORA.GenericFunctionLib.EnumGenericAssignerFunction<T>(name, regularity, device, base1Index, legends, this, PRIRORA.NetworkTypes.DisplayAs.Indexed);

            GenericGrouping generic;
            // The grouping depends only on whether the regularity is a slave regularity,
            // independent of the wrapperLength flag.
            if (!regularity.IsSlaveRegularity()) generic = new PRIRORA.GenericFunctionLib.GenericFunctionLib.NoGroupingMasterSlaveGenericGrouping(this);
            else generic = new LinkToMasterSlaveGenericGrouping(this);

            GenericStorage storageFunction;
            // A slave-only setting gets no storage. Only other settings are saved to the showfile.
            if (!wrapperLength) storageFunction = new ShowfileStorageGenericStorage(this, PRIRORA.GenericFunctionLib.GenericStorageProjectItemType.Grouped);
            else storageFunction = new PRIRORA.GenericFunctionLib.NoGenericStorage(this);

            SetFunctions(genericAssignerFunction, storageFunction, generic);
            // Set after SetFunctions, so it applies to the function that is already installed.
            // Slave-only settings get Master input validity.
            if (wrapperLength)
                genericAssignerFunction.SetInputValidity(PRIRORA.NetworkTypes.InputValidity.Master, true);
        }
    }
}
