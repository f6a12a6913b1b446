/*
 * Defines a non-transient text function for the device name that starts from an empty text value.
 * It is given an assigner with three prompts, console storage and no grouping, each bound to this
 * instance. Its hardware update does no device work itself: it only raises HardwareUpdateRequested
 * so that subscribers can act.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.IO;
using System;

namespace LiveDanteExpansion.DualDomain {
  sealed class LdeDeviceNameFunction : TextGenericFunction {
    public LdeDeviceNameFunction() : 
        base(new TextValueEventArgs(string.Empty), 
             isTransient: false) {
      // The assigner, storage and grouping objects each receive this instance, so they all act on
      // the same text value.
      SetFunctions(
        new TextGenericAssignerFunction(
                                   functionId:       deviceNameFunctionId,
                                   sessionPrompts:   deviceNamePrompts,
                                   textGenericFunction: this),
        new ConsoleStorageGenericStorage(this),
        new NoGenericGrouping(this));

      // In the Talberen environment the assigner accepts IDs only, with validation bypassed.
      if (TalberenUtils.EnvironmentIsTalberen) {
        GenericAssignerFunction.SetInputValidity(validity: InputValidity.IdsOnly, bypass: true);
      }
    }

    static readonly string[]    deviceNamePrompts  = { "LDEN", "LDE Name", "Live Dante Expansion device name" };
    static readonly FunctionId deviceNameFunctionId =
      new FunctionId("NetworkDeviceName", AssignerRegularity.EitherOrMaintainSetting, 1, 0);

    /// <summary>
    /// Only raises the event; if nothing is subscribed, the update has no effect.
    /// </summary>
    protected override void UpdateHardware() {
      RaiseHardwareUpdateRequested();
    }

    public event EventHandler HardwareUpdateRequested;

    void RaiseHardwareUpdateRequested() {
      HardwareUpdateRequested?.Invoke(this, EventArgs.Empty);
    }
  }
}
