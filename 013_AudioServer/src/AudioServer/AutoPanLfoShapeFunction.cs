using System;
using GenericFunctionLib = PRIRORA.GenericFunctionLib;
using NetworkTypes = PRIRORA.NetworkTypes;

namespace AudioServer {
  // Summary:
  //     This class represents an enum generic function which can be stored as part of
  //     a snapshot and has a master/slave relationship. It is assigner function agnostic.
  internal class AutoPanLfoShapeFunction :
              GenericFunctionLib.EnumGenericFunction<NetworkTypes.AutoPanLfoShape> {

    // Summary:
    //     Constructor..
    public AutoPanLfoShapeFunction(string name, NetworkTypes.AssignerRegularity id, Int32 flags,
        Int32 options, AutoPanServer owner)
      : base(defaultValue) {
      // Must be assigned before SetFunctions, because the storage argument reads
      // target.AutoSection and would throw on a null target.
      target = owner;
      SetFunctions(new GenericFunctionLib.EnumGenericAssignerFunction<NetworkTypes.AutoPanLfoShape>(
          name, id, flags, options, legends, this),
              new GenericFunctionLib.SnapshotStorageGenericStorage(this,
                target.AutoSection),
      new GenericFunctionLib.LinkToMasterSlaveGenericGrouping(this));
    }

    private static readonly string[] legends = new string[] { "Shp", "Shape" };

    /// <summary>
    /// Off is the initial shape for a new function.
    /// </summary>
    private static readonly NetworkTypes.EnumValueEventArgs<NetworkTypes.AutoPanLfoShape> defaultValue
        = NetworkTypes.EnumValueEventArgs<NetworkTypes.AutoPanLfoShape>.GetEnumValueEventArgs(NetworkTypes.AutoPanLfoShape.Sin);

    /// <summary>
    /// Every shape change is handed to the owning PaneDictionary; this class holds no DSP state
    /// itself.
    /// </summary>
    protected override void UpdateHardware() {
      target.UpdateLfoShape();
    }

    private readonly AutoPanServer target;
  }
}
