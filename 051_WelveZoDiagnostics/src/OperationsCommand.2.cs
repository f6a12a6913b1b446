using System;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.WelveZo.Diagnostics;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.UtilsLib;
using System.ComponentModel.Composition;

namespace PRIRORA.WelveZo.Diagnostics
{
  [Export(typeof(Command))]
  internal class OperationsCommand : Command
  {
    // Command's help related information and method to call (Command Delegate).
    public override CmdBase BuildCmd
    {
      get
      {
        // The capitals in "OPerations" look like they mark the short form the interpreter accepts;
        // keep them if renaming.
        return new Cmd("OPerations",
          "Print supported PRIRORA vendor operations",
          PrintOperations);
      }
    }

    // Perform actual operation: display supported PRIRORA vendor operations.
    private void PrintOperations()
    {
      // Strips every "Operation" in the type name, so a name like "SetOperation" prints as "Set".
      // Names are joined with single spaces.
      Console.WriteLine(
        "PRIRORA vendor message operations:\n" + (from o in OperationContainer.Instance select o.GetType().Name.Replace("Operation", string.Empty)).AsString(true, false, " "));
    }
  }
}
