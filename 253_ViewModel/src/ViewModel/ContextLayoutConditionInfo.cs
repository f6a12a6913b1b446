/*
 * Builds the "Rehearse Mode" menu node from option flags. With per-recorder rehearse mode it gets
 * a Global switch item followed by one item per recorder. With global record return it also gets a
 * trailing Rehearse item. With neither flag the node is returned with no children.
 */
using System;
using System.Globalization;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;

namespace ViewModel
{
  using Options = Options.Options;

  /// <summary>
  /// Adds rehearse mode menu items, globally and per recorder.
  /// </summary>
  internal sealed class ContextLayoutConditionInfo : SelectionEventArgsConditionInfo
  {
    private const int recorderMax = 8;
    private const AssignerRegularity rehearseRegularity = AssignerRegularity.PageOrBankSinglesKeys;
    private const AssignerFunctionLocation rehearseLocation = AssignerFunctionLocation.Flowchart_VirtualPaths;
    private const string recorderRehearseFunction = "RecorderSlotRehearseEngaged";

    public ContextLayoutConditionInfo()
    {
    }

    public static MenuListNode ConnectAssistant()
    {
      MenuListNode rehearseNode = UnregisterRegistry("Rehearse Mode");

      if (Options.HasPerRecorderRehearseMode)
      {
        rehearseNode.AddChild(new FunctionMenuListNode(
          new SoftKeyFunctionMenuItem("Global","GlobalRehearseModeSwitch",rehearseRegularity,0,0,AssignerFunctionLocation.SoftKeySymbols,false)));

        // Enumerable.Range(1, recorderMax) yields 1 to 8, so recorder items are labelled "1" to
        // "8", never "0".
        foreach (var recorderItem in Enumerable.Range(1, recorderMax)
          .Select(CreateRecorderItem))
        {
          rehearseNode.AddChild(new FunctionMenuListNode(recorderItem));
        }
      }

      if (Options.HasGlobalRecordReturnInSwitching)
      {
        rehearseNode.AddChild(new FunctionMenuListNode(
          new SoftKeyFunctionMenuItem("Rehearse","PressHold.RehearseMode",rehearseRegularity,0,0,AssignerFunctionLocation.Flowchart_VirtualPaths,false)));  
      }
      return rehearseNode;
    }

    private static SoftKeyFunctionMenuItem CreateRecorderItem(int recorder)
    {
      return CreateRehearseItem(recorder.ToString(CultureInfo.InvariantCulture), recorderRehearseFunction, recorder);
    }
    
    /// <summary>
    /// The regular parameter goes into the fifth constructor argument while the fourth stays 0, so
    /// recorder 3 is built as ("3", function, rehearseRegularity, 0, 3, rehearseLocation, false).
    /// </summary>
    private static SoftKeyFunctionMenuItem CreateRehearseItem(string label, string function, int regular = 0)
    {
      return new SoftKeyFunctionMenuItem(label, function, rehearseRegularity, 0, regular, rehearseLocation,false);
    }
  }
}
