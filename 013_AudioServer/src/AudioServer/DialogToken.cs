/*
 * Boolean switch function, off by default, bound to one ClientSet. It builds a switch assigner
 * with the standard DynAutoMakeUpGainLegends, snapshot storage in the owner's AutoSection and
 * relative master/slave grouping, and each hardware update calls AttachActivity on the owner.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using static PRIRORA.DisplayUtils.StandardLegends;

namespace AudioServer
{
  internal class DialogToken : BoolGenericFunction
  {
    public DialogToken(string activeSession, AssignerRegularity parentLock, int optionsCache, int managerCollection, ClientSet valuesPosition)
      : base(outputLength)
    {
      // Assigned before SetFunctions because the snapshot storage reads AutoSection from it.
      dataInitialized = valuesPosition;
      SetFunctions(new SwitchGenericAssignerFunction(activeSession, parentLock, optionsCache, managerCollection, DynAutoMakeUpGainLegends, this),
        new SnapshotStorageGenericStorage(this, dataInitialized.AutoSection),
        new BoolRelativeMasterSlaveGenericGrouping(this)
      );
    }

    private static readonly BoolValueEventArgs outputLength = BoolValueEventArgs.False;
    private readonly ClientSet dataInitialized;

    private void DeleteAspect()
    {

    }

    protected override void UpdateHardware()
    {
      dataInitialized.AttachActivity();
    }
  }
}
