/*
 * An assigner control that keeps an on/off LED state, set from the display values it receives.
 * Prepare stores the latest prepare arguments, and Display applies an LED value only while those
 * arguments report valid output, so Prepare has to run first. If the output is invalid, the state
 * is forced off. A change to on swaps this control's function groups; a change to off notifies the
 * shared LED-driven swapper. Repeating the current state does nothing.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerGroups
{
   internal class DatabaseEventArgs : AssignerControl
   {
      /// <summary>
      /// Null until the first state is applied, so the first SetLedState call always acts, even
      /// when the value is false.
      /// </summary>
      private bool? ledOn;
      private readonly FunctionGroupSwapper functionGroupSwapper;
      private readonly LedDrivenGroupSwapper ledDrivenGroupSwapper;
      private PrepareEventArgs previousPrepareArgs;

      public DatabaseEventArgs(string name, AssignerRegularity regularity, int regular, int index, LedDrivenGroupSwapper groupSwapper)
         : base(name, regularity, regular, index)
      {
         functionGroupSwapper = new FunctionGroupSwapper();
         ledDrivenGroupSwapper = groupSwapper;
      }

      /// <summary>
      /// Reads false until a state has been set.
      /// </summary>
      public bool QuoteTextFile => ledOn??false;

      public FunctionGroupSwapper FunctionGroupSwapper
      {
         get { return functionGroupSwapper; }
      }

      public override void Display(ValueEventArgs e)
      {
        // Display values that arrive before any Prepare call are ignored because these arguments
        // are still null.
        PrepareEventArgs prepareArgs = previousPrepareArgs;
        if (prepareArgs != null && prepareArgs.OutputValid == OutputValidity.Valid)
        {
           LedValueEventArgs args = e as LedValueEventArgs;
           if (args != null)
           {
              SetLedState(args.LedStatus == LedStatus.On);
           }
        }
      }

      public override void Prepare(PrepareEventArgs e)
      {
        previousPrepareArgs = e;
        if (previousPrepareArgs.OutputValid != OutputValidity.Valid)
        {
           SetLedState(false);
        }
      }

      private void SetLedState(bool value)
      {
        // For example, ledOn true with value true is skipped, while ledOn null with value false
        // still detaches.
        if (!ledOn.HasValue || ledOn.Value != value)
        {
           ledOn = value;
           if (value)
           {
              FunctionGroupSwapper.Swap();
           }
           else
           {
              DetachControl();
           }
        }
      }


      private void DetachControl()
      {
         ledDrivenGroupSwapper.HandleLedSwitchOff();
      }
   }
}
