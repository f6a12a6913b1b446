using System.Collections.Generic;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.CmdInterp;
using PRIRORA.GenericFunctionLib;
using PRIRORA.GenericFunctionLib.GenericFunctionLib;


namespace AudioServer
{
    /// <summary>
    /// Abstract base class provides data memory services for a specific
    /// type of setting
    /// </summary>
    /// <typeparam name="TEnum">The type of setting to provide services for</typeparam>
    internal abstract class MemoryService<TEnum> :
        EnumGenericFunction<TEnum>
        where TEnum : struct
    {
        /// <summary>
        /// Creates an instance of the MemoryService class.
        /// </summary>
        /// <param name="name">The string to use to link the settings function to
        /// its counterparts</param>
        /// <param name="regularity">The regularity of this assigner</param>
        /// <param name="port">The external port number to use.  Usually zero.</param>
        /// <param name="slot">The interface slot to use.  Usually zero</param>
        /// <param name="commandPath">The path within the Command Level system.</param>
        /// <param name="defaultValue">The initial value of the setting</param>
        /// <param name="isRoot">When true no storage is used and the input validity
        /// is set to require matching types; otherwise the value is stored in the show file</param>
        /// <param name="displayValues">If not null, the list of TEnum values to display for the setting instead 
        /// of all of the values of TEnum.</param>
        protected MemoryService(string name,
            AssignerRegularity regularity, int port, int slot,
            string[] commandPath, TEnum defaultValue,
            bool isRoot, IEnumerable<TEnum> displayValues = null)
            : base(new EnumValueEventArgs<TEnum>(defaultValue), displayValues, false)
        {
            EnumGenericAssignerFunction<TEnum> assignerFunction = new EnumGenericAssignerFunction<TEnum>(name,
                regularity, port, slot, commandPath, this, DisplayAs.EnumValue);

            GenericGrouping grouping;
            // Slave regularities link to their master so they follow its value; all others are
            // left as masters with no link.
            if (AssignerRegularityHelper.IsSlaveRegularity(regularity))
            {
                grouping = new LinkToMasterSlaveGenericGrouping(this);
            }
            else
            {
                grouping = new NoGroupingMasterSlaveGenericGrouping(this);
            }

            GenericStorage storage;
            // Root instances keep no stored value, so their value is not written to or restored
            // from the show file.
            if (!isRoot)
            {
                storage = new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.StubCategory);
            }
            else
            {
                storage = new NoGenericStorage(this);
            }

            SetFunctions(assignerFunction, storage, grouping);

            // This must follow SetFunctions so it reaches the assigner already joined to this
            // function; only matching input types may then be assigned.
            if (isRoot)
            {
                assignerFunction.SetInputValidity(InputValidity.TypesMatch, true);
            }

        }
    }
}
