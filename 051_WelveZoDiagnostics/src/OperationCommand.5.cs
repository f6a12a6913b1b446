/*
 * Looks up the operation named by the user's argument; a missing name returns null silently, while
 * an unmatched one prints a message first.
 */
using System;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.WelveZo.Diagnostics;
using PRIRORA.WelveZo.Implementation.Operations;

namespace PRIRORA.WelveZo.Diagnostics
{
  internal abstract class OperationCommand : Command
  {
    public Operation GetOperation(UserArgumentValues argumentValues)
    {
      if (!argumentValues.GetValueForArgument(OperationNameArgumentName, out string operationName))
      {
        return null;
      }

      // Case-sensitive substring match on the type name, where the first match in container order
      // wins.
      Operation operation = OperationContainer.Instance.FirstOrDefault(o => o.GetType().Name.Contains(operationName));
      if (operation == null)
      {
        Console.WriteLine("Unknown operation: " + operationName);
        return null;
      }

      return operation;
    }
  }
}
