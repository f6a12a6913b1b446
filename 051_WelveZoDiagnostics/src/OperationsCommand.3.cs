/*
 * Exports an "OPerations" command that prints every operation in the container, each shown as its
 * type name with "Operation" removed and the names joined by spaces.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.WelveZo.Diagnostics;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Diagnostics
{
  [Export(typeof(Command))]
  internal class OperationsCommand : Command
  {
    override public CmdBase BuildCmd => new Cmd("OPerations", "Print supported PRIRORA vendor operations", PrintOperations);

    void PrintOperations()
    {
      // Replace drops every occurrence of "Operation" in the name, not only a trailing one.
      Console.WriteLine("PRIRORA vendor message operations:\n" + OperationContainer.Instance.Select(o => o.GetType().Name.Replace("Operation", string.Empty)).AsString(true, false, " "));
    }
  }
}
