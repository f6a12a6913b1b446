/*
 * Holds the low pass frequency of a SimpleDelayBlock, with a default of 20000, and passes each
 * change to UpdateLowPass. Its static constructor registers an upgrader for two stored names under
 * two regularities.
 */
using System;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.DisplayUtils;

namespace AudioServer
{
 /// <summary>
 /// GenericFunction for controlling the low pass parameter in a SimpleDelayBlock.
 /// </summary>
 internal class SimpleDelayLowPassFunction :
  RealGenericFunction
 {
  public const double DefaultFrequency = 20000;
  static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(DefaultFrequency);

  private readonly SimpleDelayBlock simpleDelayBlock;

  /// <summary>
  /// A value stored below version 22 as exactly 5000.0 loads as 20000, so 5000.0 saved at version
  /// 21 becomes 20000 while 4999.0 is kept.
  /// </summary>
  static SimpleDelayLowPassFunction()
  {
   RealValueSnapshotUpgrader upgrader = new RealValueSnapshotUpgrader(5000.0,
    DefaultFrequency, 22);
   SnapshotStorageGenericStorage.RegisterUpgrader(upgrader,
    "SimpleDelayLowPass",
    AssignerRegularity.PerRackObject);
   SnapshotStorageGenericStorage.RegisterUpgrader(upgrader,
    "SimpleDelayLowPass",
    AssignerRegularity.PerDspRackObject);
   SnapshotStorageGenericStorage.RegisterUpgrader(upgrader,
    "ShortSimpleDelayLowPass",
    AssignerRegularity.PerRackObject);
   SnapshotStorageGenericStorage.RegisterUpgrader(upgrader,
    "ShortSimpleDelayLowPass",
    AssignerRegularity.PerDspRackObject);
  }

  /// <summary>
  /// The default of 20000 is the exact value that UpdateLowPass maps to a coefficient of 1.0, and
  /// any other value goes through the exponential formula.
  /// </summary>
  public SimpleDelayLowPassFunction(string name,
      int number,
      AssignerRegularity regularity,
      int subIndex,
      SimpleDelayBlock block)
   : base(defaultValue, 200.0, DefaultFrequency, Double.NaN, 19999.0, false)
  {
   simpleDelayBlock = block;

   // add functions

   SetFunctions(new KnobGenericAssignerFunction(name,
         regularity,
         number,
         subIndex,
         DisplayAs.DisplayAsFreq,
         StandardLegends.LpfFreqLegends,
         this,
         false,
         ScaleType.Logarithmic,
         Double.NaN,
         Double.NaN,
         0.4,
         DisplayUnits.DisplayUnitsUnknown),
     new FactorRealSnapshotStorageGenericStorage(this, block.AutoSection),
     new FactorRelativeMasterSlaveGenericGrouping(this));
  }

  /// <summary>
  /// Delegates to the block, which reads the current value under its lock.
  /// </summary>
  protected override void UpdateHardware()
  {
   simpleDelayBlock.UpdateLowPass();
  }
 }
}
