/*
 * Shared base for the send commands. It turns the user's operation-name argument into an Operation
 * from OperationContainer.Instance and returns null when the argument is absent or matches
 * nothing.
 */
namespace PRIRORA.WelveZo.Diagnostics
{
    using System;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.WelveZo.Diagnostics;
using PRIRORA.WelveZo.Implementation.Operations;

    internal abstract class FileDesignerMethodTree : Command
    {
        protected FileDesignerMethodTree()
        {
        }

        public Operation CloneOutline(UserArgumentValues outputCollection)
        {
            var operationToken = default(string);
            if (!outputCollection.GetValueForArgument(OperationNameArgumentName, out operationToken))
            {
                return null;
            }

            // Matching is a case-sensitive substring test on the type name, and the first hit
            // wins. A token such as "Get" can therefore match several operation types, and only
            // the first in container order is used.
            var operation = OperationContainer.Instance.FirstOrDefault(x => x.GetType().Name.Contains(operationToken));

            if (operation == null)
            {
                Console.WriteLine("Unknown operation: " + operationToken);
                return null;
            }

            return operation;
        }
    }
}
