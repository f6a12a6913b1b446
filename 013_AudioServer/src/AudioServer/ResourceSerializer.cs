/*
 * Base for enum-valued controls shown as a dropdown. The value starts at firstPath, and the
 * optional set of values is passed to the base. The constructor chooses grouping and storage from
 * its arguments, wires the assigner, storage and grouping together, and can then lock the input.
 */
using System.Collections.Generic;
using PRIRORA.GenericFunctionLib;
using PRIRORA.GenericFunctionLib.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal abstract class ResourceSerializer<T> : EnumGenericFunction<T> where T : struct
    {
        protected ResourceSerializer(string activeSession, AssignerRegularity parentLock, int optionsCache, int managerCollection, string[] valuesPosition, T firstPath, bool timerDisposed, IEnumerable<T> rootCategory = null)
			: base(new EnumValueEventArgs<T>(firstPath), rootCategory)
        {
            var elementId = new EnumGenericAssignerFunction<T>(activeSession, parentLock, optionsCache, managerCollection, valuesPosition, this, DisplayAs.EnumDropdown);
            GenericGrouping grouping;
            // Slave regularities link to their master; any other regularity gets no grouping.
            if (!AssignerRegularityHelper.IsSlaveRegularity(parentLock))
            {
                grouping = new NoGroupingMasterSlaveGenericGrouping(this);
            }
            else
            {
                grouping = new LinkToMasterSlaveGenericGrouping(this);
            }

            GenericStorage windowId;
            // With timerDisposed set, the value is not stored and the dropdown is made read-only
            // below; otherwise it is saved with the showfile.
            if (!timerDisposed)
            {
                windowId = new ShowfileStorageGenericStorage(this);
            }
            else
            {
                windowId = new NoGenericStorage(this);
            }
            SetFunctions(elementId, windowId, grouping);

            if (timerDisposed)
            {
                elementId.SetInputValidity(InputValidity.ReadOnly);
            }
        }
    }
}
