/*
 * Defines a boolean generic function that starts false, driven by an assigner switch with three
 * labels and backed by storage picked when the instance is built.
 */
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.RalneRen
{
    internal class AssistantEditorOutlineAttribute : BoolGenericFunction
    {
        public AssistantEditorOutlineAttribute(string lockCache, AssignerRegularity lastLog, int userDataMap, int parentPath, FileStorageFileId currentTimer) : base(BoolValueEventArgs.False, default(bool))
        {
            GenericStorage genericStorage;
            // The global option decides the storage once per instance: memento file storage in the
            // user-data category for the control-room core family, console storage otherwise.
            if (global::Options.Options.IsControlRoomCoreFamily)
            {
                genericStorage = new MementoFileStorageGenericStorage(this, currentTimer, FileStorageCategory.UserData, default(bool));
            }
            else
            {
                genericStorage = new ConsoleStorageGenericStorage(this);
            }
            // SetFunctions wires the switch assigner, the chosen storage and a no-grouping object
            // to this instance.
            SetFunctions(new SwitchGenericAssignerFunction(lockCache, lastLog, userDataMap, parentPath, new string[]
            {
                "HibS",
                "HibScr",
                "Hibernate screens"
            }, this), genericStorage, new NoGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
        }
    }
}
