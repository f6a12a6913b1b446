/*
 * A bus setting that gates a second, re-enable setting. Each time its own value is set up or
 * written to hardware, it forces the re-enable value to false while this setting is off. It also
 * marks the re-enable input invalid or valid to match this setting's state.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class GroupContext : BoolBusSettingFunction
    {
        private readonly BoolBusSettingFunction reenableFunction;

        /// <summary>
        /// The reenable argument must not be null, because the constructor immediately dereferences
        /// it through UpdateReenableFunction.
        /// </summary>
        public GroupContext(string name, AssignerRegularity regularity, int regular,
            int index, string[] legends, ProcessingBlock block,
            BoolValueEventArgs defaultValue, BoolBusSettingFunction reenable)
            : base(name, regularity, regular, index,
                legends, block, defaultValue, GenericFunctionStorageClass.ShowfileStorage)
        {
            reenableFunction = reenable;
            UpdateReenableFunction();
        }

        protected override void UpdateHardware()
        {
            base.UpdateHardware();
            UpdateReenableFunction();
        }

        /// <summary>
        /// When the current value is false, the re-enable value is reset and its input is made
        /// invalid. When it is true, the input becomes valid but the re-enable value is left
        /// unchanged.
        /// </summary>
        private void UpdateReenableFunction()
        {
            BoolValueEventArgs current = CurrentBoolValue;

            if(!current.BoolValue)
            {
                reenableFunction.SetValue(BoolValueEventArgs.False);
            }

            reenableFunction.GenericAssignerFunction.SetInputValidity(current.BoolValue ? InputValidity.InputValid : InputValidity.InputInvalid, true);
        }
    }
}
