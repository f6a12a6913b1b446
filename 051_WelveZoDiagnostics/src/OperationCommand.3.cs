/*
 * Shared base for the commands that act on one named vendor operation. GetOperation reads the
 * operation-name argument and resolves it against the operation container, returning null when the
 * name is absent or unknown.
 */
using System;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Diagnostics;
using PRIRORA.WelveZo.Implementation.Operations;

namespace PRIRORA.WelveZo.Diagnostics
{
    internal abstract class OperationCommand : Command
    {
        protected OperationCommand()
        {
        }

        public Operation GetOperation(UserArgumentValues userArguments)
        {
            string operationName;
            // A missing argument returns null without printing anything, and callers stop on null.
            if (!userArguments.GetValueForArgument(OperationNameArgumentName, out operationName))
                return null;

            // Matching is a case-sensitive substring test on the type name, and the first hit in
            // container order wins. For example, "Gain" would match GainOperation and also any
            // other type whose name contains "Gain".
            Operation operation = OperationContainer.Instance.FirstOrDefault(_ => _.GetType().Name.Contains(operationName));

            if (operation == null)
            {
                Console.WriteLine("Unknown operation: " + operationName);
                return null;
            }
            return operation;
        }
    }
}
