using System;
using System.Linq;
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.WelveZo.Implementation.Messaging;
using PRIRORA.WelveZo.Diagnostics;

namespace PRIRORA.WelveZo.Diagnostics
{
    /// <summary>
    /// Abstract base class exposes method to select match by name.
    /// </summary>
    abstract class OperationCommand : Command
    {
        /// <summary>
        /// Select an operation to use for matching incoming ConMon device communication, most aptly named after
        /// what action that is used when a match is selected.
        /// </summary>
        /// <param name="args">User arguments holding the operation name.</param>
        /// <returns>The matching operation, or null.</returns>
        public Operation SelectQueue(UserArgumentValues args)
        {
            string operationName = null;

            // A missing operation name argument gives null without printing anything; only an
            // unmatched name prints a message.
            if (!args.GetValueForArgument(OperationNameArgumentName, out operationName))
            {
                return null;
            }

            OperationNameMatcher matcher = new OperationNameMatcher
            {
                name = operationName
            };

            // Matching is a case-sensitive substring test on the type name, so a short name can
            // match several operations and the first in container order wins.
            Operation operation = OperationContainer.Instance.FirstOrDefault(matcher.Matches);

            if (operation == null)
            {
                // Callers treat null as handled, so the reason is printed here.
                Console.WriteLine("Unknown operation: " + matcher.name);
                return null;
            }

            return operation;
        }

        sealed class OperationNameMatcher
        {
            internal string name;

            internal bool Matches(Operation operation)
            {
                // Contains on the full type name, so typing the shorter form shown by the
                // operations list still matches.
                return operation.GetType().Name.Contains(this.name);
            }
        }
    }
}
