using System;
using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Tagging;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.ConsoleIO
{
  /// <summary>
  /// Generic function for generating unique 4 byte global tag ids.
  /// </summary>
  public sealed class GlobalTagUidFactoryGenericFunction : GenericFunction, IGeneratesGlobalTagUids
  {
    /// <summary>
    /// Ctor.
    /// </summary>
    public GlobalTagUidFactoryGenericFunction()
      :
      base(new NullableIntValueEventArgs(default(int?)), true)
    {
      SetFunctions(
        new NoGenericAssignerFunction(
          new FunctionId("GlobalTagUidFactory", NetworkTypes.AssignerRegularity.PerConsole, 0, 0), this),
        new ConsoleStorageGenericStorage(this),
        new NoGenericGrouping(this));

      //Load the stored value at initialisation.
      ((FileStorageGenericStorage)GenericStorage).ForceLoad();
    }

    protected override void UpdateHardware()
    {
      //NOP, The hardware always uses the value this generator generates.
    }

    private void StoreLastId(int id)
    {
      SetValue(new NullableIntValueEventArgs(id), false, FunctionNewValueOrigin.Unknown);
    }

    #region IGeneratesIntUids implementation

    int IGeneratesIntUids.GenerateNext(HashSet<int> usedValues)
    {
      int nextId;
      NullableIntValueEventArgs intEventArgs = CurrentValue as NullableIntValueEventArgs;
      // If no id has been stored yet, a random unused id is chosen; after that, ids count up from
      // the last one stored.
      if (intEventArgs == null ||
          intEventArgs.NullableIntValue == null)
      {
        nextId = new RandomIntUidGenerator().GenerateNext(usedValues);
      }
      else
      {
        // note, if nearly all ids are in use, this may spin for a long time looking for a free uid.
        nextId = intEventArgs.NullableIntValue.Value;
        // Counts up from the last id and skips every id in use: last 5 with 6 and 7 used gives 8.
        do
        {
          nextId++;
        }
        while (usedValues.Contains(nextId));
      }

      // The new id is stored at once so the next call continues from it.
      StoreLastId(nextId);
      return nextId;
    }

    #endregion
  }
}
