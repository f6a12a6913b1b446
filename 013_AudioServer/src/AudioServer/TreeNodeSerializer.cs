/*
 * A gate bus setting that governs a linked bus setting. It is built with no intercancel set. At
 * construction, and after each base hardware update, RemoveAction runs. When this setting is off
 * it forces the linked setting to false and marks its input invalid-disabled; when on, it only
 * marks that input valid. Turning this setting back on does not restore the linked value, which
 * stays false until it is set again.
 */
using System;
using Common = PRIRORA.AudioServer.Common;
using GenericFunctionLib = PRIRORA.GenericFunctionLib;
using NetworkTypes = PRIRORA.NetworkTypes;

namespace AudioServer {
  // This class represents a boolean bus setting which enables or disables a linked bus setting
  // function and switches it off when it is off itself.
  internal class TreeNodeSerializer : Common.ProcessingBlockLib.BoolBusSettingFunction {
    // Summary:
    //     Constructor.
    public TreeNodeSerializer(string name, NetworkTypes.AssignerRegularity id, Int32 flags,
                                      Int32 options, string[] legends, Common.ProcessingBlockLib.ProcessingBlock block,
                                      NetworkTypes.BoolValueEventArgs defaultValue, Common.ProcessingBlockLib.BoolBusSettingFunction linkedFunction)
      : base(name, id, flags, options, legends, block, defaultValue, Common.Settings.SettingsStorageClass.Gate, (GenericFunctionLib.IntercancelSet)null) {
            linked = linkedFunction;

      RemoveAction();
    }

    protected override void UpdateHardware() {
      // The base update runs first, so the gate's own hardware state is applied before the linked
      // setting is changed.
      base.UpdateHardware();
      RemoveAction();
    }

    private void RemoveAction(){
      bool enabled = CurrentBoolValue.BoolValue;
      if (!enabled)
              linked.SetValue(NetworkTypes.BoolValueEventArgs.False);
      linked.GenericAssignerFunction.SetInputValidity(
          enabled ? NetworkTypes.InputValidity.Valid : NetworkTypes.InputValidity.InvalidDisabled);
}

    private readonly Common.ProcessingBlockLib.BoolBusSettingFunction linked;
  }
}
