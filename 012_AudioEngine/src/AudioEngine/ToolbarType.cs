/*
 * Assigner function that feeds DSP load data to displays, fetching it once on construction and
 * again on each GetDataNow request; LoadDataEnable sends the enable request instead.
 */
using System.Diagnostics;
using AssignerLib;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioEngine
{
  internal class ToolbarType : AssignerFunction
  {
    private readonly DeploymentSite dspLoad;

    public ToolbarType(DeploymentSite dspLoad)
      : base(
        "DSPLoadData", AssignerRegularity.DspLoadData, 0, 0, DisplayAs.LoadData, null,
        InputValidity.LocalSwitch, OutputValidity.OutputNotAlwaysValid, DisplayUnits.NotInUse,
        LedColourType.Ignore, true)
    {
      // Must be set before ListAction, which calls into dspLoad.
      this.dspLoad = dspLoad;
      ListAction();
    }

    protected static SeverityTraceSource Log = new SeverityTraceSource("LoadDataAssignerFunction",
      SourceLevels.Information);

    protected override void Input(ValueEventArgs e)
    {
      // The cast throws if the event is not LoadDataValueEventArgs; requests other than the two
      // cases below are ignored.
      var request = ((LoadDataValueEventArgs) e).LoadDataRequest;

      switch (request)
      {
        case LoadDataRequest.LoadDataEnable:
          dspLoad.InsertXmlFile();
          break;
        case LoadDataRequest.GetDataNow:
          ListAction();
          break;
      }
    }

    public void ListAction()
    {
      // May be null when no reply arrives, and is sent to displays as it is.
      var loadData = dspLoad.BatchBuildMemory();
      SendToDisplays(new LoadDataValueEventArgs(loadData, LoadDataRequest.LoadDataNoLog));
    }
  }
}
