using PRIRORA.GenericFunctionLib;
using PRIRORA.GenericFunctionLib.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.Settings;
using System.Collections.Generic;

namespace AudioServer
{
    /// <summary>
    /// A system file system stored setting of an enum type
    /// </summary>
    /// <typeparam name="Enum">The Enum type</typeparam>
    internal abstract class DiskLoader<Enum> : EnumGenericFunction<Enum> where Enum : struct
    {
        /// <summary>
        /// When offset is true nothing is stored, so the value can be read but not loaded or saved.
        /// </summary>
        protected DiskLoader(string name, AssignerRegularity regularity, int generatorCache, int displayUri, 
            string[] serialDataInstance, Enum currentNode, bool offset, IEnumerable<Enum> variableToken = null) : base(new EnumValueEventArgs<Enum>(currentNode), variableToken)
        {
            EnumGenericAssignerFunction<Enum> defaultStorage = new EnumGenericAssignerFunction<Enum>(name, regularity, generatorCache, displayUri, serialDataInstance, this);

            //Check to see if this should have grouping 
            GenericGrouping grouping;
            // Slave regularities follow their master; all others get master/slave grouping that
            // does no linking.
            if (!regularity.IsSlaveRegularity())
                grouping = new NoGroupingMasterSlaveGenericGrouping(this);
            else grouping = new LinkToMasterSlaveGenericGrouping(this);

            //Check to see if this is settable (If it's not settable it's just a getter)
            GenericStorage settableController;
            if (!offset) settableController = new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.SystemSettings);
            else settableController = new NoGenericStorage(this);

            SetFunctions(defaultStorage, settableController, grouping);

            // Input comes only from the console, because a value that is never stored needs no
            // setting from elsewhere.
            if (offset) //to reiterate the explanation above, if we can't load can't save, we don't need to set it
                defaultStorage.SetInputValidity(InputValidity.ConsoleOnly);
        }
    }
}
