/*
 * Provides the solo mute switch for a PartitionTable: a boolean function that starts false, is
 * bound to a switch control with mute legends and is stored with the solo settings. Its hardware
 * update logs the value and asks the owning table to recompute. While the switch is true, the
 * table's solo gain reads as 0.0.
 */
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
  internal class NodeToken : BoolGenericFunction
  {
    private readonly PartitionTable valuesCollection;

    public NodeToken(string queryHeader, AssignerRegularity currentKeywords, int firstUserData, int timerMap, PartitionTable nodeLength) : base(NodeToken.lastUrl, false)
    {
      this.valuesCollection = nodeLength;

      this.SetFunctions(new SwitchGenericAssignerFunction(queryHeader, currentKeywords, firstUserData, timerMap,
        StandardLegends.MuteLegends, this),
      new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.SoloSettings),
      new NoGenericGrouping(this));
    }
    private static readonly BoolValueEventArgs lastUrl = BoolValueEventArgs.False;

    #region events

    private void QuoteStream()
    {
    }

    #endregion events

    #region properties

    #endregion properties

    protected override void UpdateHardware()
    {
      StoreInvoker.queryHeader.TraceEvent(TraceEventType.Verbose, 0, "SoloMuteFunction: Update Hardware called with value {0}", base.CurrentBoolValue);
      // The table's ResolveAspect also refreshes every solo channel path.
      this.valuesCollection.ResolveAspect();
    }
  }  // end NodeToken
}  // end AudioServer namespace
