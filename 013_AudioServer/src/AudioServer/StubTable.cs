/*
 * Provides a boolean master mute switch with its own legends. It keeps no stored state and is
 * grouped as master and slaves. Its hardware update does nothing, so toggling it drives no
 * hardware from this class.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
  class StubTable : BoolGenericFunction
  {
    public StubTable(string queryHeader, AssignerRegularity currentKeywords, int firstUserData, int timerMap)
      : base(StubTable.wrapperID, false)
    {
      this.SetFunctions(
        new SwitchGenericAssignerFunction(queryHeader, currentKeywords, firstUserData, timerMap,
          new string[] { "SIPM", "SIP Mute Master" }, this),
        new NoGenericStorage(this),
        new BoolRelativeMasterSlaveGenericGrouping(this)
      );
    }
    private static readonly BoolValueEventArgs wrapperID = BoolValueEventArgs.False;

    protected override void UpdateHardware()
    {
    }
  }
}
