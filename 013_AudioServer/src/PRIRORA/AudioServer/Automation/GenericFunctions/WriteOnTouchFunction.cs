/*
 * A bool switch, false by default, that says whether a touch should start an automation write. It
 * is stored through the clear-only showfile storage for dynamic automation. UpdateHardware raises
 * TouchShouldTriggerWriteChanged, and subscribers read the new state from TouchShouldTriggerWrite.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.Automation.GenericFunctions
{
    public class WriteOnTouchFunction : BoolGenericFunction
    {
        private const bool DefaultValue = false;

        public WriteOnTouchFunction(string functionName, AssignerRegularity regularity, int regular,
                                    int index, string[] legends)
            : base(BoolValueEventArgs.GetBoolValueEventArgs(false), false)
        {
            SetFunctions(new SwitchGenericAssignerFunction(functionName, regularity, regular, index, legends, this), new ClearOnlyShowfileStorageGenericStorage(this, GenericStorageProjectItemType.DynamicAutomation), new NoGenericGrouping(this));
        }

        public event System.EventHandler TouchShouldTriggerWriteChanged;

        private void OnTouchShouldTriggerWriteChanged()
        {
            TouchShouldTriggerWriteChanged?.Invoke(this, System.EventArgs.Empty);
        }

        /// <summary>
        /// Reads the live switch value each time rather than a cached copy.
        /// </summary>
        public bool TouchShouldTriggerWrite { get { return CurrentBoolValue.BoolValue; } }

        protected override void UpdateHardware()
        {
            OnTouchShouldTriggerWriteChanged();
        }
    }
}
