using System;
using DisplayUtils = PRIRORA.DisplayUtils;
using GenericFunctionLib = PRIRORA.GenericFunctionLib;
using NetworkTypes = PRIRORA.NetworkTypes;

namespace AudioServer {
  // Summary:
  //     This abstract class represents a generic function for a bandwidth. This class
  //     can be stored as part of a snapshot and has master/slave functionality.
  internal abstract class ActivatorTree : GenericFunctionLib.RealGenericFunction {

    // Summary:
    //     Constructor.
    protected ActivatorTree(string name, NetworkTypes.AssignerRegularity id,
                            Int32 flags, Int32 options, ToolboxSet owner)
      : base(defaultValue, 0.5, 10.0) {
            ParentBlock = owner;
            // Offset storage and offset-relative grouping, unlike the factor-based pair used for
            // frequency.
            SetFunctions(new GenericFunctionLib.KnobGenericAssignerFunction(name, id,
                            flags, options, NetworkTypes.DisplayAs.DisplayAsQ,
                                   DisplayUtils.StandardLegends.BandwidthLegends, this),
                                   new GenericFunctionLib.OffsetRealSnapshotStorageGenericStorage(
                                               this, owner.AutoSection),
                                               new GenericFunctionLib.OffsetRelativeMasterSlaveGenericGrouping(
                                                           this));
    }

    /// <summary>
    /// Default 1, inside the 0.5 to 10.0 range given to the base constructor.
    /// </summary>
    private static readonly NetworkTypes.RealValueEventArgs defaultValue = new NetworkTypes.RealValueEventArgs(1);

    // Summary:
    //     Gets the block that owns this function.
    protected ToolboxSet ParentBlock { get; private set; }
  }
}
