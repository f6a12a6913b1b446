/*
 * Follows an LED state from display updates and swaps function groups when it changes. Prepare
 * records the latest arguments and forces the LED off when output is not valid. Display changes
 * the LED only when the last Prepare was valid and the value carries LED status. UpdateLedState
 * acts only on transitions: turning on calls FunctionGroupSwapper.Swap, and turning off calls the
 * shared ledDrivenGroupSwapper.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;



namespace PRIRORA.AssignerGroups
{
  class ClientCollection : AssignerControl
  {
    /// <summary>
    /// Null until the first update, so even an initial off state triggers HandleLedSwitchOff.
    /// </summary>
    bool? ledOn = null;
    readonly FunctionGroupSwapper functionGroupSwapper = new FunctionGroupSwapper();
    readonly LedDrivenGroupSwapper ledDrivenGroupSwapper;
    PrepareEventArgs lastPrepareArgs;


    public ClientCollection(string name, AssignerRegularity regularity, int firstIndex, int secondIndex, LedDrivenGroupSwapper ledDrivenGroupSwapper) : base(name, regularity, firstIndex, secondIndex) { this.ledDrivenGroupSwapper = ledDrivenGroupSwapper; }

    public bool RegisterAspect => this.ledOn ?? false;

    public FunctionGroupSwapper FunctionGroupSwapper { get { return this.functionGroupSwapper; } }

    public override void Display(ValueEventArgs value)
    {
      PrepareEventArgs previousValue = this.lastPrepareArgs;
      // Before any Prepare call, lastPrepareArgs is null and Display does nothing.
      if(previousValue != null && (previousValue.OutputValid == OutputValidity.Valid)
          && value is LedValueEventArgs ledValue)
        UpdateLedState(ledValue.LedStatus == LedStatus.LedValid);
    }

    public override void Prepare(PrepareEventArgs args)
    {
      this.lastPrepareArgs = args;
      if(this.lastPrepareArgs.OutputValid != OutputValidity.Valid)
        UpdateLedState(false);
    }

    void UpdateLedState(bool isOn)
    {
      // For example, unset→false switches off, a second false does nothing, and false→true swaps.
      if(!this.ledOn.HasValue || (this.ledOn.Value != isOn))
      {
        this.ledOn = isOn;
        if(isOn)
          this.FunctionGroupSwapper.Swap();
        else
          HandleLedSwitchOff();
      }
    }

    void HandleLedSwitchOff() { ledDrivenGroupSwapper.HandleLedSwitchOff(); }
  }
}
