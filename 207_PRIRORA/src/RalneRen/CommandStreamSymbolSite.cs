/*
 * Builds a boolean screen-hibernate function from three parts bound to this instance: a switch
 * assigner function known by three names, a storage chosen by product family, and no grouping.
 * UpdateHardware does nothing, so the value is only switched and stored.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen;

namespace PRIRORA.RalneRen
{
    /// <summary>
    /// Screen hibernate function.
    /// </summary>
    internal class CommandStreamSymbolSite : BoolGenericFunction
    {
        public CommandStreamSymbolSite(string name, AssignerRegularity regularity, int regular, int index,
            FileStorageFileId fileId)
            : base(BoolValueEventArgs.False, false)
        {
            GenericStorage storage;
            // Control room core family builds keep the value in a file identified by fileId; other
            // builds use console storage and ignore fileId.
            if (Options.Options.IsControlRoomCoreFamily)
            {
                // Use simple file system storage.
                storage = new MementoFileStorageGenericStorage(this, fileId, FileStorageCategory.InternalRead, false);
            }
            else
            {
                // Use console storage.
                storage = new ConsoleStorageGenericStorage(this);
            }

            SetFunctions(
                new SwitchGenericAssignerFunction(name, regularity, regular,
                    index, new[] { "HibS", "HibScr", "Hibernate screens" }, this),
                storage,
                new NoGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
        }
    }
}
