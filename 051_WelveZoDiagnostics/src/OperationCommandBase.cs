using System;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.WelveZo.Diagnostics;
using PRIRORA.WelveZo.Implementation.Operations;

namespace PRIRORA.WelveZo.Diagnostics
{
  /// <summary>
  /// Base implementation of <see cref="Command"/> that suits command objects that explore all
  /// existing/available operations for a command implementation.
  /// </summary>
  internal abstract class OperationCommandBase : Command
  {
    /// <summary>
    /// Does nothing.
    /// </summary>
    protected OperationCommandBase()
    {
    }

    /// <summary>
    /// Retrieves the <see cref="Operation"/> whose name contains the operation name given in <paramref name="tags"/>.
    /// </summary>
    /// <param name="tags">User arguments holding the operation name to look for, can be a part of the entire operation name.</param>
    /// <returns>The desired operation or <see langword="null"/> if none found.</returns>
    public Operation FindOperation(UserArgumentValues tags)
    {
      string operationName;
      // A missing name argument returns null silently, with no console message, unlike an
      // unmatched name.
      if (!tags.GetValueForArgument(OperationNameArgumentName, out operationName))
        return null;

      var tag = new { operationName };
      // The match is a case-sensitive substring of the type name, and the first match in container
      // order wins; "Get" could pick any operation whose name holds it. An empty name matches the
      // first operation.
      var operation = (from o in OperationContainer.Instance
                       where o.GetType().Name.Contains(tag.operationName)
                       select o).FirstOrDefault();
      if (operation == null)
      {
        // Printed here so callers can return on null without reporting again.
        Console.WriteLine("Unknown operation: " + tag.operationName);
        return null;
      }
      return operation;
    }
  }
}
