/*
 * A bool switch, false by default and stored with the showfile's dynamic automation data. On each
 * change it copies its value into the static flag that decides whether a scene recall always
 * applies the dynamic automation write.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.Automation.GenericFunctions
{
    public class SceneRecallGlobalWriteFunction : BoolGenericFunction
    {
        private const bool DefaultValue = false;

        public SceneRecallGlobalWriteFunction(string functionName, AssignerRegularity regularity, int regular,
                                              int index, string[] legends)
            : base(BoolValueEventArgs.GetBoolValueEventArgs(false), false)
        {
            SetFunctions(new SwitchGenericAssignerFunction(functionName, regularity, regular, index, legends, this), new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.DynamicAutomation), new NoGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
                // The target is static, so if more than one instance exists, the last one updated
                // sets the flag for all of them.
                SnapshotStorageGenericStorage.SceneRecallAlwaysAppliesDynamicAutomationWrite = CurrentBoolValue.BoolValue;
        }
    }
}
