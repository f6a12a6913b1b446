/*
 * A real-valued function for the high pass filter frequency, clamped to 20–20000 Hz with a 20 Hz
 * default. It is shown as a frequency on a logarithmic knob. Snapshots store it as a factor, and
 * master/slave grouping moves slaves by the same ratio. After each value change, UpdateHardware
 * asks the owning FunctionStack to push the new frequency through ConnectDevice.
 */
using System;
using DisplayUtils = PRIRORA.DisplayUtils;
using GenericFunctionLib = PRIRORA.GenericFunctionLib;
using NetworkTypes = PRIRORA.NetworkTypes;

namespace AudioServer {
  // Summary:
  //     This class represents a generic function for the high pass filter frequency.
  //     This class is restorable and has master/slave functionality.
  internal class EditorProvider : GenericFunctionLib.RealGenericFunction {

    // Summary:
    //     Constructor.
    public EditorProvider(string name, NetworkTypes.AssignerRegularity id, Int32 flags,
                                  Int32 options, FunctionStack owner)
      : base(defaultValue, 20.0/*Hz*/, 20000.0/*Hz*/) {
      SetFunctions(new GenericFunctionLib.KnobGenericAssignerFunction(name, id, flags,
          options, NetworkTypes.DisplayAs.Frequency, DisplayUtils.StandardLegends.HpfFreqLegends,
                            this, false, NetworkTypes.ScaleType.Logarithmic),
                      new GenericFunctionLib.FactorRealSnapshotStorageGenericStorage(this,
                                                                                  owner.AutoSection),
                      new GenericFunctionLib.FactorRelativeMasterSlaveGenericGrouping(this));
            target = owner;
    }

    private static readonly NetworkTypes.RealValueEventArgs defaultValue = new NetworkTypes.RealValueEventArgs(20);

    protected override void UpdateHardware() {
      target.ConnectDevice();
    }

    private readonly FunctionStack target;
  }
}
