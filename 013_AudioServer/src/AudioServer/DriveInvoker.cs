using System;
using GenericFunctionLib = PRIRORA.GenericFunctionLib;
using NetworkTypes = PRIRORA.NetworkTypes;

namespace AudioServer {
  // Summary:
  //     This class represents an integer generic function which can be stored as part of
  //     a snapshot and has no grouping. It is assigner function agnostic.
  internal class DriveInvoker : GenericFunctionLib.IntRealGenericFunction {


    // Summary:
    //     Constructor.
    public DriveInvoker(string name, NetworkTypes.AssignerRegularity id, Int32 flags, Int32 options,
                          NetworkTypes.AutoSection section, int number, NetworkConverter.OutlineQueue queue)
      : base(new NetworkTypes.RealValueEventArgs((double)number), (double)number,
              (double)number) {
            // Default, minimum and maximum are all number, so e.g. number 3 gives a fixed range of
            // 3 to 3.
            pointNumber = number;
      outlineQueue = queue;
            SetFunctions(new GenericFunctionLib.KnobGenericAssignerFunction(name, id, flags,
                        options, NetworkTypes.DisplayAs.Integer,
                            legends, this),
                           new GenericFunctionLib.SnapshotStorageGenericStorage(this, section),
                           new GenericFunctionLib.NoGenericGrouping(this));
    }

    private static readonly string[] legends = new string[] { "IP#" };

    protected override void UpdateHardware() {
      // Passes this insert point's number with the current value so the queue can tell the points
      // apart.
      outlineQueue.CopyBuilder(pointNumber, CurrentIntValue);
    }

    private readonly NetworkConverter.OutlineQueue outlineQueue;
    private readonly int pointNumber;   
  }
}
