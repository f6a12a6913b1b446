/*
 * Defines a boolean switch function that starts as true and has no hardware to drive. Its value is
 * kept in memento file storage on control-room core family builds and in console storage
 * otherwise. It is published through a switch assigner function that carries the given name and
 * legends.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;

namespace PRIRORA.RalneRen.InputMonitor
{
    public class InputManagerEnabledFunction : BoolGenericFunction
    {
        public InputManagerEnabledFunction(string name, AssignerRegularity regularity, int regular, int index, string[] legends, FileStorageFileId fileId)
            : base(BoolValueEventArgs.True, false)
        {
            GenericStorage storage;
            if (Options.Options.IsControlRoomCoreFamily)
                storage = new MementoFileStorageGenericStorage(this, fileId, FileStorageCategory.Misc, false);
            else
                storage = new ConsoleStorageGenericStorage(this);

            SetFunctions(
                new SwitchGenericAssignerFunction(name, regularity, regular, index, legends, this),
                storage,
                new NoGenericGrouping(this));
        }

        protected override void UpdateHardware() { }
    }
}
