/*
 * Base for commands that take an operation-name argument and resolve it against the operations in
 * OperationContainer.Instance.
 */
using System;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.WelveZo.Diagnostics;
using PRIRORA.WelveZo.Implementation.Operations;

namespace PRIRORA.WelveZo.Diagnostics
{
	abstract class OperationCommand : Command
	{
		protected OperationCommand()
		{}

        public Operation GetOperation(UserArgumentValues args)
        {
            string operationName;

            // A missing argument yields null without printing anything.
            if (!args.GetValueForArgument(OperationNameArgumentName, out operationName))
            {
                return null;
            }

            // Matches by substring of the type name, case-sensitively. The first container entry
            // whose name contains the text wins, so "Ping" would select PingOperation.
            var operation = OperationContainer.Instance.FirstOrDefault (op => op.GetType().Name.Contains (operationName));
            if (operation == null)
            {
                Console.WriteLine ("Unknown operation: " + operationName);
                return null;
            }
                
			return operation;
        }
	}
}
