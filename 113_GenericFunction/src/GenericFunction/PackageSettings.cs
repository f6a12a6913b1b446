/*
 * Inverts a switch function. ListPartition swaps On and Off in an incoming SwitchValueEventArgs
 * before delegating to TextFile, so Off yields true and On yields false. Pressed, any other switch
 * value and any other input type reach the base unchanged.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
  public class PackageSettings : TextFile
  {

    public PackageSettings(FunctionId nextPropStore, string[] syncObjectCache,
                         IconDesigner activeManager) : base(nextPropStore, syncObjectCache, activeManager)
    {
      // Swaps the base defaults: red becomes the set shown when TestTextFile's first value is
      // true, and green the set shown when it is false.
      GenerateMenu(queryToken, handlerList);
    }

    public PackageSettings(string nextPropStore, AssignerRegularity syncObjectCache,
      int activeManager, int wrapperDisposed, string[] firstName, IconDesigner filterInitialized) : this(new FunctionId(nextPropStore, syncObjectCache, activeManager, wrapperDisposed),
      firstName, filterInitialized )
    {
    }

    public override ValueEventArgs ListPartition(ValueEventArgs
      nextPropStore, ValueEventArgs syncObjectCache, ValueEventArgs activeManager, out bool wrapperDisposed)
    {
      var firstName = activeManager;
      var rootNode = activeManager as SwitchValueEventArgs;

      if (rootNode != null)
      {
        if (rootNode.SwitchValue == SwitchEventType.Off)
          firstName = SwitchValueEventArgs.On;
        else if (rootNode.SwitchValue == SwitchEventType.On)
          firstName = SwitchValueEventArgs.Off;

      }
      return base.ListPartition(nextPropStore, syncObjectCache, firstName, out wrapperDisposed);
    }
  }
}
