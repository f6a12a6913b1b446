/*
 * Abstract base for enum-valued solo functions. Its constructor builds the enum assigner function,
 * a grouping and a storage, then registers all three together with SetFunctions.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using System.Collections.Generic;

namespace AudioServer
{
    internal abstract class EditorManager<T> : EnumGenericFunction<T> where T : struct, System.Enum
    {
        #region Protected Constructors

        /// <summary>
        /// A true reasonInstance chooses NoGenericStorage and marks the input valid; false chooses
        /// showfile storage of the Solo item type. keywords is passed to the base as the allowed
        /// values.
        /// </summary>
        protected EditorManager(string d, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, string[] activeNames, T colorEnabled, bool reasonInstance, IEnumerable<T> keywords = null) : base(EnumValueEventArgs<T>.GetEnumValueEventArgs(colorEnabled), keywords)
        {
            EnumGenericAssignerFunction<T> enumAssignerFunction = new EnumGenericAssignerFunction<T>(d, reasonCount, syncObjectLength, activeKeywords, activeNames, this, DisplayAs.DisplayAsEnum);
            // Slave regularities link to their master; all other regularities get no grouping.
            GenericGrouping grouping = AssignerRegularityHelper.IsSlaveRegularity(reasonCount) ? (GenericGrouping)new LinkToMasterSlaveGenericGrouping(this) : new NoGroupingMasterSlaveGenericGrouping(this);
            GenericStorage storage = reasonInstance ? (GenericStorage)new NoGenericStorage(this) : new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Solo);
            SetFunctions(enumAssignerFunction, storage, grouping);

            if (reasonInstance)
            {
                enumAssignerFunction.SetInputValidity(InputValidity.InputValid, true);
            }
        }

        #endregion Protected Constructors
    }
}
