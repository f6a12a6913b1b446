using System;
using GenericFunctionLib = PRIRORA.GenericFunctionLib;
using NetworkTypes = PRIRORA.NetworkTypes;

namespace AudioServer {
  // Summary:
  //     This class represents a boolean generic function which can be stored as part of
  //     a show file and has a master/slave relationship. It is assigner function agnostic.
  internal class FileInvoker : GenericFunctionLib.BoolGenericFunction {

    // Summary:
    //     Constructor.
    public FileInvoker(string name, NetworkTypes.AssignerRegularity id, Int32 flags,
                       Int32 options, FunctionService owner)
      : base(defaultValue) {
            // Stored in the show file as an AlwaysActive item rather than a plain Boolean, and
            // linked master/slave unlike OptionsType.
            SetFunctions(new GenericFunctionLib.SwitchGenericAssignerFunction(name, id, flags,
          options, new string[] { "EAct", "Ext/Default Input Always Active"}, this),
          new GenericFunctionLib.ShowfileStorageGenericStorage(this,
              GenericFunctionLib.GenericStorageProjectItemType.AlwaysActive),
      new GenericFunctionLib.LinkToMasterSlaveGenericGrouping(this));
            target = owner;
    }

    private static readonly NetworkTypes.BoolValueEventArgs defaultValue = NetworkTypes.BoolValueEventArgs.False;

    /// <summary>
    /// Every change, including ones arriving through master/slave linking, is handed to the owning
    /// FunctionService.
    /// </summary>
    protected override void UpdateHardware() {
      target.CopyPlugin();
    }

    private readonly FunctionService target;
  }
}
