/*
 * Generates integer UIDs for global tags and records the last one issued as the function's current
 * value. The constructor wires an assigner, console storage and grouping into the generic function
 * and forces the storage to load before any UID is requested.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.GenericFunctionLib;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Tagging;
using PRIRORA.NetworkTypes;

namespace PRIRORA.ConsoleIO
{
  [Export(typeof(IGeneratesGlobalTagUids))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  internal sealed class MenuInfo : GenericFunction, IGeneratesGlobalTagUids, IGeneratesIntUids
  {
    [ImportingConstructor]
    public MenuInfo()
      : base(new NullableIntValueEventArgs(), true)
    {
      SetFunctions(new NoGenericAssignerFunction(new FunctionId("GlobalTagUidFactory",
                                                                AssignerRegularity.SingleManaged), this),
                   new ConsoleStorageGenericStorage(this),
                   new NoGenericGrouping(this));

      ((ConsoleStorageGenericStorage) GenericStorage).ForceLoad();
    }

    protected override void UpdateHardware() {}

    private void StoreLastUid(int uid)
    {
      SetValue(new NullableIntValueEventArgs(uid), false);
    }

    int IGeneratesIntUids.GenerateNext(HashSet<int> usedUids)
    {
      int nextInt;
      var asInt = CurrentValue as NullableIntValueEventArgs;
      // With no stored value, a random UID not in usedUids is taken. Otherwise counting starts one
      // above the last UID and skips used ones. For example, with a last UID of 7 and 8 and 9
      // used, the result is 10.
      if (asInt == null || asInt.NullableIntValue == null)
      {
        nextInt = new RandomIntUidGenerator().GenerateNext(usedUids);
      }
      else
      {
        nextInt = asInt.NullableIntValue.Value;
        do
        {
          nextInt++;
        }
        while (usedUids.Contains(nextInt));
      }
      StoreLastUid(nextInt);
      return nextInt;
    }
  }
}
