/*
 * Holds a text value with "QryS"/"Query State" legends that is neither stored nor grouped. Its
 * hardware update does nothing, so the text only lives in the function's value.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace FrontPanel.Shared
{
  internal class ToolbarSiteActivityService : TextGenericFunction
  {
    public ToolbarSiteActivityService(string name,
      AssignerRegularity regularity,
      int index,
      int screenNumber,
      string initialText)
      : base(new TextValueEventArgs(initialText))
    {
      SetFunctions(new TextGenericAssignerFunction(name, regularity, index, screenNumber,
        new[] { "QryS", "Query State" },
        this),
                   new NoGenericStorage(this),
                   new NoGenericGrouping(this));
    }

    /// <summary>
    /// Left empty, so text changes drive no hardware.
    /// </summary>
    protected override void UpdateHardware()
    {
    }
  }
}
