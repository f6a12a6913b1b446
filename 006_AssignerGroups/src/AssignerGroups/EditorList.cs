/*
 * Control that keeps track of an LED state taken from value events. When the LED turns on, it
 * swaps its own function groups, and when it turns off, it hands over to the shared LED-driven
 * swapper. Display acts only while the last Prepare reported valid output, and a Prepare with
 * invalid output forces the LED off. State changes run their action only when the state really
 * changes.
 */
namespace PRIRORA.AssignerGroups
{
  using PRIRORA.AssignerGroups;
  using PRIRORA.AssignerLib;
  using PRIRORA.UtilsLib;

  using PRIRORA.NetworkTypes;


  internal class EditorList
    : AssignerControl
  {
    /// <summary>
    /// Null means no state has been set yet; ConnectAndClearServer reports false in that case.
    /// </summary>
    private bool? ledOn;

    private readonly FunctionGroupSwapper functionGroupSwapper;
    private readonly LedDrivenGroupSwapper ledDrivenGroupSwapper;
    private PrepareEventArgs lastPrepareEventArgs;

    public EditorList(
      string name, AssignerRegularity regularity, int controlIndex, int channelIndex,
      LedDrivenGroupSwapper groupSwapper)
      : base(name, regularity, controlIndex, channelIndex)
    {
      functionGroupSwapper = new FunctionGroupSwapper();
      ledDrivenGroupSwapper = groupSwapper;
    }

    public bool ConnectAndClearServer
    {
      get { return ledOn ?? false; }
    }

    public FunctionGroupSwapper FunctionGroupSwapper
    {
      get { return functionGroupSwapper; }
    }

    public override void Display(ValueEventArgs e)
    {
      // Reads the field once, so the null check and the validity check see the same object.
      var lastPrepareEventArgs = this.lastPrepareEventArgs;
      if (lastPrepareEventArgs != null && lastPrepareEventArgs.OutputValid == OutputValidity.Valid)
      {
        // Value events that are not LED events are ignored.
        if (e is LedValueEventArgs ledEventArgs)
        {
          SetLedState(ledEventArgs.LedStatus == LedStatus.On);
        }
      }
    }

    public override void Prepare(PrepareEventArgs e)
    {
      lastPrepareEventArgs = e;

      if (lastPrepareEventArgs.OutputValid != OutputValidity.Valid)
      {
        SetLedState(false);
      }
    }

    private void SetLedState(bool isOn)
    {
      // Because ledOn starts as null, the first call always acts. Example: a first call with false
      // stores false and runs HandleLedSwitchOff, and a second call with false does nothing.
      if (!ledOn.HasValue || (ledOn.Value != isOn))
      {
        ledOn = isOn;

        if (isOn)
        {
          FunctionGroupSwapper.Swap();
        }
        else
        {
          HandleLedSwitchOff();
        }
      }
    }

    private void HandleLedSwitchOff()
    {
      ledDrivenGroupSwapper.HandleLedSwitchOff();
    }
  }
}
