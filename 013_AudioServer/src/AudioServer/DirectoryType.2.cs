using System.Collections.Generic;
using PRIRORA.GenericFunctionLib;
using PRIRORA.GenericFunctionLib.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{

    /// <summary>
    /// Abstract class for 2-state and 3-state indicator items.
    ///
    /// This class implements the abstract <see cref="EnumGenericFunction{T}"/> and generic assignable function.
    /// </summary>
    abstract class DirectoryType<T> : EnumGenericFunction<T> where T : struct
    {
/// <summary>
/// Protects derived classes by configuring standard assigner and view management.
/// </summary>
/// <param name="name">The name of the assigner</param>
/// <param name="regularity">Defines the logical type for the generic assigner function</param>
/// <param name="index">The assigner index</param>
/// <param name="subIndex">The assigner sub-index</param>
/// <param name="legends">The legends of the enumerated values</param>
/// <param name="defaultValue">Initial value of the generic assigner</param>
/// <param name="displayOnly">Indicates that the item is not saved and its input validity is set</param>
/// <param name="allowedValues">The values that may be chosen</param>
        protected DirectoryType(string name, AssignerRegularity regularity, int index, int subIndex, string[] legends, T defaultValue, bool displayOnly, IEnumerable<T> allowedValues = null)
            : base(new EnumValueEventArgs<T>(defaultValue), allowedValues, false)
        {
            var function = new EnumGenericAssignerFunction<T>(name, regularity, index, subIndex, legends, this);
            GenericGrouping grouping;

            // Slave regularities follow their master's value; all other regularities get
            // master-slave grouping with no linking.
            if (regularity.IsSlaveRegularity())
            {
                grouping = new LinkToMasterSlaveGenericGrouping(this);
            }
            else
            {
                grouping = new NoGroupingMasterSlaveGenericGrouping(this);
            }

            GenericStorage storage;
            
            // Only items that are not display-only are written to the showfile, so a display-only
            // item starts from its default each time.
            if (!displayOnly)
            {
                storage = new ShowfileStorageGenericStorage(this);
            }
            else
            {
                storage = new NoGenericStorage(this);
            }

            SetFunctions(function, storage, grouping);
                

            // The validity is set after SetFunctions so that it applies to the assigner once it is
            // attached to this function.
            if (displayOnly)
            {
                function.SetInputValidity((InputValidity)1, true);
            }
        }        


    }
}
