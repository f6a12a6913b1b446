/*
 * Exposes one AutoBlock's automation mode as an enum generic function that is stored with the
 * showfile's dynamic automation data and has no grouping. The choices are every AutomationMode
 * value except Invalid. When the value changes, UpdateHardware asks the AutomationModeManager to
 * apply the mode to this block.
 */
using System.Linq;

using PRIRORA.AudioServer.Automation.GenericFunctions;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class AutomationModeFunction : EnumGenericFunction<AutomationMode>
    {
        private readonly AutoBlock autoBlock;
        private readonly AutomationModeManager paneStack;

        public AutomationModeFunction(string functionName, AssignerRegularity regularity, int regular, int index,
                           string[] legends, AutoBlock autoBlock, AutomationModeManager paneStack,
                           AutomationMode defaultMode)
            : base(EnumValueEventArgs<AutomationMode>.GetEnumValueEventArgs(defaultMode), SelectableModes, false)
        {
            this.paneStack = paneStack;
            this.autoBlock = autoBlock;
            SetFunctions(new EnumGenericAssignerFunction<AutomationMode>(functionName, regularity, regular, index, legends, this, DisplayAs.DisplayAsEnum), new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.DynamicAutomation), new NoGenericGrouping(this));
        }

        /// <summary>
        /// A static field, so it is set up before any instance constructor runs, even though the
        /// base constructor call above uses it.
        /// </summary>
        private static readonly AutomationMode[] SelectableModes = ((AutomationMode[])System.Enum.GetValues(typeof(AutomationMode))).Where(mode => mode != AutomationMode.Invalid).ToArray();

        /// <summary>
        /// Builds a new array from ValidEntries on every call, so callers can change the result
        /// without affecting the function.
        /// </summary>
        internal AutomationMode[] ValidModes { get { return ValidEntries.ToArray(); } }

        protected override void UpdateHardware()
        {
            paneStack.UpdateMode(autoBlock);
        }
    }
}
