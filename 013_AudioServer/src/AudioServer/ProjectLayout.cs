/*
 * Provides the solo gain knob for a PartitionTable: a real-valued function shown in dB with gain
 * legends and stored with the solo settings. GenerateResource converts the current dB value into a
 * linear gain for the table's calculations. The hardware update logs the value and asks the owning
 * table to recompute.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
  internal class ProjectLayout : RealGenericFunction
  {
    private readonly PartitionTable valuesCollection;

    public ProjectLayout(string queryHeader, AssignerRegularity currentKeywords, int firstUserData, int timerMap, PartitionTable nodeLength) : base(ProjectLayout.lastUrl, -10000.0, 10.0, -85.0, double.NaN, false)
    {
      this.valuesCollection = nodeLength;

      this.SetFunctions(new KnobGenericAssignerFunction(queryHeader, currentKeywords, firstUserData, timerMap,
        DisplayAs.SignedFloat, StandardLegends.GainLegends, this, false, ScaleType.Linear, double.NaN, double.NaN, 1, DisplayUnits.dB, defaultValue: 1),
      new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.SoloSettings),
      new NoGenericGrouping(this));
    }
    /// <summary>
    /// Its -10000.0 value is passed to the base constructor.
    /// </summary>
    private static readonly RealValueEventArgs lastUrl = new RealValueEventArgs(-10000.0);

    #region events

    private void QuoteStream()
    {
    }

    #endregion events

    #region properties

    /// <summary>
    /// Read by PartitionTable.FindPartition and InsertActivator, which multiply by it rather than
    /// by the dB value.
    /// </summary>
    public double GenerateResource => ProcessingBlockUtils.DBToGain(base.CurrentRealValue.RealValue);

    #endregion properties

    protected override void UpdateHardware()
    {
      StoreInvoker.queryHeader.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "SoloGainFunction: Update Hardware called with value {0}", base.CurrentRealValue);
      this.valuesCollection.ResolveAspect();
    }
  }  // end ProjectLayout
}  // end AudioServer namespace
