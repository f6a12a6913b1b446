/*
 * Exposes DSP load data to the console as a GUI-only assigner function for all devices. It pushes
 * a full snapshot when constructed and on each Dump request, and forwards Rebalance requests.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioEngine
{
  internal class MethodFactory : AssignerFunction
  {
    private readonly ClientDictionary _dataController;

    public MethodFactory(ClientDictionary dataController)
      : base("DSPLoadData",
        AssignerRegularity.AllDevice,
        0,
        0,
        DisplayAs.DspLoadView,
        null,
        InputValidity.Valid,
        OutputValidity.GuiOnly,
        DisplayUnits.Numerical,
        LedColourType.NoLed)
    {
      _dataController = dataController;
      // This runs while ClientDictionary is still being constructed. A null snapshot is sent as it
      // is.
      SendLoadData();
    }


    protected static SeverityTraceSource TraceSource =
      new SeverityTraceSource("LoadDataAssignerFunction", System.Diagnostics.SourceLevels.Information);

    protected override void Input(ValueEventArgs e)
    {
      // The cast assumes every input carries load-data arguments. Requests other than Rebalance
      // and Dump are ignored.
      switch (((LoadDataValueEventArgs)e).LoadDataRequest)
      {
        case LoadDataRequest.Rebalance:
          _dataController.Rebalance();
          break;

        case LoadDataRequest.Dump:
          SendLoadData();
          break;
      }
    }

    public void SendLoadData()
    {
      var loadData = _dataController.GetLoadData();

      SendToDisplays(new LoadDataValueEventArgs(loadData, LoadDataRequest.Full));
    }
  }
}
