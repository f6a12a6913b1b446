/*
 * Exposes a near-field compensation switch as a boolean generic function that defaults to true. It
 * uses a switch assigner named by childSession, snapshot storage in the service's AutoSection, and
 * master/slave grouping. Hardware updates call DisconnectPlugin on that service.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using Tracer = PRIRORA.DebugTracerLib.DebugTracerLib;

namespace AudioServer
{
  class OutlineToken : BoolGenericFunction
  {
    private static readonly string[] childSession =
    {
      "NFC", "Near field compensation"
    };

    private readonly OptionsService wrapperLength;

    public OutlineToken(string queryHeader, AssignerRegularity currentKeywords,
      int firstUserData, int timerMap,
      OptionsService nodeLength)
      : base(BoolValueEventArgs.True, false)
    {
      // This is assigned first because the snapshot storage below reads its AutoSection.
      this.wrapperLength = nodeLength;
      SetFunctions(
        new SwitchGenericAssignerFunction(queryHeader, currentKeywords,
          firstUserData, timerMap,
          childSession, this),
        new SnapshotStorageGenericStorage(this, wrapperLength.AutoSection),
        new LinkToMasterSlaveGenericGrouping(this));
    }

    protected override void UpdateHardware()
    {
      wrapperLength.DisconnectPlugin();
    }
  }
}
