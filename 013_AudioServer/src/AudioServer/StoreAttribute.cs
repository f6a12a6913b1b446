/*
 * A boolean local pan switch that defaults to off, is stored in snapshots and follows its master
 * through linked master/slave grouping. Its legends come from a shared formatted cache whose
 * longest form holds a {0} placeholder, and GetLegends is given legendName. On every hardware
 * update it hands the regularity it was built for to the GroupSet through ChangePage. The switch's
 * own value is not passed, so the GroupSet must read it itself.
 */
using System;
using AssignerLib = PRIRORA.AssignerLib;
using GenericFunctionLib = PRIRORA.GenericFunctionLib;
using NetworkTypes = PRIRORA.NetworkTypes;

namespace AudioServer {
  // Summary:
  //     This class represents a boolean generic function which can be stored as part of
  //     a snapshot and has a master/slave relationship. It is assigner function agnostic.
  internal class StoreAttribute : GenericFunctionLib.BoolGenericFunction {

    // Summary:
    //     Constructor.
    public StoreAttribute(string name, NetworkTypes.AssignerRegularity id,
        Int32 flags, Int32 options, NetworkTypes.AssignerRegularity localRegularity
  , string legendName, GroupSet groups, NetworkTypes.AutoSection section)
      : base(defaultValue) {
      targetRegularity = localRegularity;
      groupSet = groups;
        SetFunctions(new GenericFunctionLib.SwitchGenericAssignerFunction(name, id, flags,
          options, legendCache.GetLegends(legendName), this),
        new GenericFunctionLib.SnapshotStorageGenericStorage(this, section),
      new GenericFunctionLib.LinkToMasterSlaveGenericGrouping(this));
        }

    private static readonly NetworkTypes.BoolValueEventArgs defaultValue = NetworkTypes.BoolValueEventArgs.False;

    protected override void UpdateHardware() {
      groupSet.ChangePage(targetRegularity);
    }

    /// <summary>
    /// The cache is static, so every instance draws on the same legend set and only the legendName
    /// argument differs.
    /// </summary>
    private static readonly AssignerLib.Helpers.FormattedLegendCache legendCache = new
        AssignerLib.Helpers.FormattedLegendCache(new string[] { "Pan", "Local Pan", "{0} Local Pan" });

    private readonly GroupSet groupSet;
    private readonly NetworkTypes.AssignerRegularity targetRegularity;
  }
}
