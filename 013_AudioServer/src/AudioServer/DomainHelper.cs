/*
 * Turns a bus setting into an enable switch for a second setting. After construction and after
 * each hardware update, a false value forces the dependent setting to false and marks its assigner
 * input invalid. A true value only marks the input valid and leaves the dependent's value as it
 * was.
 */
using PRIRORA.AudioServer.Common;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.Common.Settings;
using PRIRORA.CmdInterp;
using PRIRORA.GenericFunctionLib;
using PRIRORA.ModalDialogLib;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante;
using PRIRORA.TempestUtils;

namespace AudioServer
{
    internal class DomainHelper : BoolBusSettingFunction
    {
        private readonly BoolBusSettingFunction dependent;

        public DomainHelper(string name, AssignerRegularity regularity, int channel, int slot, string[] legends, ProcessingBlock processingBlock, BoolValueEventArgs defaultValue, BoolBusSettingFunction dependent)
            : base(name, regularity, channel, slot, legends,
                processingBlock, defaultValue, GenericFunctionStorageClass.NoStorage)
        {
            this.dependent = dependent;
            // Runs in the constructor so the dependent is correct from the start, not only after
            // the first change.
            UpdateDependent();
        }

        protected override void UpdateHardware()
        {
            base.UpdateHardware();
            UpdateDependent();
        }

        private void UpdateDependent()
        {
            var enabled = CurrentBoolValue.BoolValue;
            if (!enabled)
            {
                // The dependent is cleared before its input is disabled, so a switched-off
                // dependent cannot stay true while it can no longer be changed.
                dependent.SetValue(BoolValueEventArgs.False, false, FunctionNewValueOrigin.Unknown);
            }
            dependent.GenericAssignerFunction.SetInputValidity(enabled ? InputValidity.InputValid : InputValidity.InputInvalid, true);
        }
    }
}
