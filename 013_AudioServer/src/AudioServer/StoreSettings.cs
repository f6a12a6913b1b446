/*
 * Assigner function for the system Model enum whose action checks each requested model with the
 * system model function. The incoming value is always passed through, and the action is only
 * flagged as ignored when that model may not be used.
 */
using System;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.GenericFunctionLib;
using PRIRORA.AudioServer.SystemCapabilities;
using PRIRORA.NetworkTypes;
using RalneRen = PRIRORA.RalneRen.Platform;

namespace AudioServer
{
    /// <summary>
    /// Enum generic assigner function for setting the model
    /// </summary>
    class StoreSettings : EnumGenericAssignerFunction<Model>
    {
        private readonly SystemModelGenericFunction modelFunction;

        private static readonly string[] categorySet = new[] { "Mdl", "Model" };

        public StoreSettings(string name, AssignerRegularity regularity, int iOStyle, int parentPath, SystemModelGenericFunction modelFunction)
            : base(name, regularity, iOStyle, parentPath, StoreSettings.categorySet, modelFunction, DisplayAs.ModulePath)
        {
            this.modelFunction = modelFunction;
        }

        // Inherited from Base.EnumGenericAssignerFunction
        public override ValueEventArgs AssignerAction(
            ValueEventArgs currentDisplayValue,
            ValueEventArgs currentUngroupedValue,
            ValueEventArgs linkedRawInputVal,
            out bool ignoreAction)
        {
            // Only Model enum values are accepted; any other value type reaches the throw below.
            var newGainModeEvEnumArgs = linkedRawInputVal as EnumValueEventArgs<Model>;

            if (newGainModeEvEnumArgs != null)
            {
                // The value is still returned when ignored, so the caller decides what happens
                // through ignoreAction rather than receiving a null.
                ignoreAction = !this.modelFunction.ModelMayBeUsed(newGainModeEvEnumArgs.EnumValue);

                return newGainModeEvEnumArgs;
            }

            throw new ArgumentOutOfRangeException("linkedRawInputVal", "not an EnumValueEventArgs<Model>");
        }
    }
}
