/*
 * Switch function with other LED presets and a different reading of Operate and Reset. Its
 * constructor sets the on slot to the on preset and the off slot to flashing, leaving the last
 * slot as the base set it. ClearDrive replaces an Operate input with SwitchValueEventArgs.Off and
 * a Reset input with SwitchValueEventArgs.On before the base computes the boolean, and
 * UnregisterTeltanex applies the same mapping, Reset to On and Operate to Off, to what the base
 * returns.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.GenericFunctionLib
{
    public class ToolbarScopeRegistryTree : ControlTypeRegistryTree
    {
        public ToolbarScopeRegistryTree(FunctionId urlList, string[] cancelInitialized, DeploymentTokenRegistryTree parentVersion)
            : base(urlList, cancelInitialized, parentVersion)
        {
            // Null for the third slot keeps the base's last preset, the off preset.
            DeployImageAndTestStream(onState, flashingState, null);
        }

        public ToolbarScopeRegistryTree(string urlList, AssignerRegularity cancelInitialized, int parentVersion, int childUrl, string[] userDataID,
                         DeploymentTokenRegistryTree categoryID)
            : this(new FunctionId(urlList, cancelInitialized, parentVersion, childUrl), userDataID, categoryID)
        {
        }


        #region overwrites
        public override ValueEventArgs ClearDrive(ValueEventArgs urlList, ValueEventArgs cancelInitialized, ValueEventArgs parentVersion, out bool childUrl)
        {
            // Every input that is not an Operate or Reset switch value, boolean inputs included,
            // passes to the base unchanged.
            ValueEventArgs inValue = parentVersion;
            SwitchValueEventArgs switchVal = parentVersion as SwitchValueEventArgs;
            if (switchVal != null)
            {
                if (switchVal.SwitchValue == SwitchEventType.Operate)
                    inValue = SwitchValueEventArgs.Off;
                else if (switchVal.SwitchValue == SwitchEventType.Reset)
                    inValue = SwitchValueEventArgs.On;
            }
            return base.ClearDrive(urlList, cancelInitialized, inValue, out childUrl);
        }

        protected override ValueEventArgs UnregisterTeltanex(ValueEventArgs urlList, ValueEventArgs cancelInitialized, ValueEventArgs parentVersion)
        {
            // The base throws for an input that is not boolean, so the mapping below runs only on
            // a switch value the base produced.
            ValueEventArgs result = base.UnregisterTeltanex(urlList, cancelInitialized, parentVersion);
            ValueEventArgs ret = result;
            SwitchValueEventArgs switchVal = result as SwitchValueEventArgs;
            if (switchVal != null)
            {
                if (switchVal.SwitchValue == SwitchEventType.Reset)
                    ret = SwitchValueEventArgs.On;
                else if (switchVal.SwitchValue == SwitchEventType.Operate)
                    ret = SwitchValueEventArgs.Off;
            }
            return ret;
        }

        #endregion
    }
}
