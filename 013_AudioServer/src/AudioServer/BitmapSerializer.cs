/*
 * Boolean switch function, off by default, bound to one ClientSet. It builds a switch assigner
 * with the Names legends, snapshot storage in the owner's AutoSection and master/slave linking,
 * and each hardware update calls ProcessProject on the owner.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
  internal class BitmapSerializer : BoolGenericFunction
  {
    public BitmapSerializer(string activeSession, AssignerRegularity parentLock, int optionsCache, int managerCollection, ClientSet valuesPosition)
      : base(outputLength)
    {
      // Assigned before SetFunctions because the snapshot storage reads AutoSection from it.
      dataInitialized = valuesPosition;
      SetFunctions(new SwitchGenericAssignerFunction(activeSession, parentLock, optionsCache, managerCollection, Names, this),
        new SnapshotStorageGenericStorage(this, dataInitialized.AutoSection),
        new LinkToMasterSlaveGenericGrouping(this)
      );
    }

    private static readonly string[] Names = new[] { "DEs", "DeEss", "DeEsser" };
    private static readonly BoolValueEventArgs outputLength = BoolValueEventArgs.False;
    private readonly ClientSet dataInitialized;

    private void DeleteAspect()
    {

    }

    protected override void UpdateHardware()
    {
      dataInitialized.ProcessProject();
    }
  }
}
