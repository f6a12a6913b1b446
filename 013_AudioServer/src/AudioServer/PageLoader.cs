/*
 * Passes a Model from the linked raw input through as the value to assign, and asks the owning
 * SystemModelGenericFunction whether that model may be used. If it may not, the value is still
 * returned but the action is flagged to be ignored. Input of any other type is rejected with an
 * exception.
 */
using System;
using PRIRORA.AudioServer.SystemCapabilities;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer {
    internal class PageLoader : EnumGenericAssignerFunction<Model> {
        private readonly SystemModelGenericFunction systemModelFunction;

        public PageLoader(string name, AssignerRegularity regularity, int instance, int page, SystemModelGenericFunction systemModelFunction)
            : base(name, regularity, instance, page, displayNames, systemModelFunction, DisplayAs.DisplayAsEnum)
        {
            this.systemModelFunction = systemModelFunction;
        }

        private static readonly string[] displayNames = { "Mdl", "Model" };

        public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawInputVal, out bool ignoreAction)
        {
            var modelValue = linkedRawInputVal as EnumValueEventArgs<Model>;
            if (modelValue != null) {
                // ignoreAction is true when the licence status is IsNotLicensed or Unknown.
                ignoreAction = !systemModelFunction.ModelMayBeUsed(modelValue.EnumValue);
                return modelValue;
            }
            throw new ArgumentOutOfRangeException("linkedRawInputVal", "not an EnumValueEventArgs<Model>");
        }
    }
}
