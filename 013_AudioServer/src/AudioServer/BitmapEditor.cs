using System;
using GenericFunctionLib = PRIRORA.GenericFunctionLib;
using NetworkTypes = PRIRORA.NetworkTypes;

namespace AudioServer {
  // Summary:
  //     This class represents a boolean generic function which can be stored as part of
  //     a snapshot and has a master/slave relationship. It is assigner function agnostic.
  internal class BitmapEditor : GenericFunctionLib.BoolGenericFunction {

    // Summary:
    //     Constructor..
    public BitmapEditor(string name, NetworkTypes.AssignerRegularity id,
                    Int32 flags, Int32 options, PaneSite owner)
      : base (defaultValue) {
      // The storage reads owner.AutoSection directly, so this assignment only matters for
      // UpdateHardware.
      target = owner;
        SetFunctions(new GenericFunctionLib.SwitchGenericAssignerFunction(name, id, flags,
                    options, legends, this),
                    new GenericFunctionLib.SnapshotStorageGenericStorage(this,
                        owner.AutoSection),
                          new GenericFunctionLib.LinkToMasterSlaveGenericGrouping(this));
    }

    /// <summary>
    /// Three legend widths, shortest first.
    /// </summary>
    private static readonly string[] legends = new string[] { "S+20", "S +20dB", "Side +20dB" };

    /// <summary>
    /// Side +20dB starts off.
    /// </summary>
    private static readonly NetworkTypes.BoolValueEventArgs defaultValue = NetworkTypes.BoolValueEventArgs.False;

    /// <summary>
    /// Every switch change is handed to the owning PaneSite.
    /// </summary>
    protected override void UpdateHardware() {
      target.AttachDirectory();
    }

    private readonly PaneSite target;
  }
}
