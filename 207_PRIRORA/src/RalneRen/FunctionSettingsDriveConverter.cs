/*
 * Defines a stored boolean switch that starts as false and carries fixed legends for hibernating
 * screens. Storage is memento file storage on control-room core family builds and console storage
 * otherwise. UpdateHardware does nothing, so the value has no hardware to drive.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;

namespace PRIRORA.RalneRen
{
    internal class FunctionSettingsDriveConverter : BoolGenericFunction
    {
        public FunctionSettingsDriveConverter(string name, AssignerRegularity regularity, int regular, int index, FileStorageFileId fileId)
            : base(BoolValueEventArgs.False, false)
        {
            GenericStorage storage;
            if (Options.Options.IsControlRoomCoreFamily)
                storage = new MementoFileStorageGenericStorage(this, fileId, FileStorageCategory.Misc, false);
            else
                storage = new ConsoleStorageGenericStorage(this);

            SetFunctions(
                new SwitchGenericAssignerFunction(name, regularity, regular, index,
                    new[] { "HibS", "HibScr", "Hibernate screens" }, this),
                storage,
                new NoGenericGrouping(this));
        }

        protected override void UpdateHardware() { }
    }
}
