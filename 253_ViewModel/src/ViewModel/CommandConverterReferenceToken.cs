/*
 * Supplies a single menu entry: each SelectVector call returns a new function node for the "MIDI
 * Event Reset" soft key, bound to MidiReset in PerformanceSetup scope.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;

namespace ViewModel
{
   internal class CommandConverterReferenceToken : ConditionEditorReferenceToken
   {
      public CommandConverterReferenceToken()
      {

      }

      public MenuListNode SelectVector()
      {
         return new FunctionMenuListNode(new SoftKeyFunctionMenuItem("MIDI Event Reset", "MidiReset", AssignerRegularity.PerformanceSetup, 0, 0, AssignerFunctionLocation.Miscellaneous, false));
      }
   }
}
