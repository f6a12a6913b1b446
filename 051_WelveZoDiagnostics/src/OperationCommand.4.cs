/*
 * Base for commands that pick an operation by the name the user typed: FindOperation reads the
 * operation-name argument and returns the first operation in OperationContainer.Instance whose
 * type name contains it.
 */
using PRIRORA.CmdInterp;
using PRIRORA.WelveZo.Diagnostics;
using PRIRORA.WelveZo.Implementation.Operations;
using System;
using System.Linq;

namespace PRIRORA.WelveZo.Diagnostics
{
    internal abstract class OperationCommand : Command
    {
        protected OperationCommand()
        {
        }

        public Operation FindOperation(UserArgumentValues arguments)
        {
            var info = new OperationNameMatcher();

            // Retrieve user provided argument value.
            if (!arguments.GetValueForArgument(OperationNameArgumentName, out info.operationName))
            {
                // A missing argument returns null without printing anything.
                return null;
            }

            // The match is a case-sensitive substring test, so the container's order decides the
            // result when several type names contain the text.
            Operation operation = OperationContainer.Instance.FirstOrDefault(info.Matches);

            if (operation == null)
            {
                Console.WriteLine("Unknown operation: " + info.operationName);

                return null;
            }

            return operation;
        }

        private sealed class OperationNameMatcher
        {
            public string operationName;

            internal bool Matches(Operation operation)
            {
                return operation.GetType().Name.Contains(operationName);
            }
        }
    }
}
