/*
 * Adds the "OPerations" console command, which prints the name of every operation held in
 * OperationContainer.Instance on one line after a heading.
 */
using PRIRORA.CmdInterp;
using PRIRORA.WelveZo.Diagnostics;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.UtilsLib;
using System;
using System.ComponentModel.Composition;
using System.Linq;

namespace PRIRORA.WelveZo.Diagnostics
{
    [Export(typeof(Command))]
    internal class ListOperationsCommand : Command
    {
        public ListOperationsCommand()
        {
        }

        public override CmdBase BuildCmd
        {
            get
            {
                return new Cmd("OPerations", "Print supported PRIRORA vendor operations", PrintOperations);
            }
        }

        private void PrintOperations()
        {
            Console.WriteLine("PRIRORA vendor message operations:\n" + OperationContainer.Instance.Select(GetOperationName).AsString(true, false, " "));
        }

        private static string GetOperationName(Operation operation)
        {
            // Every occurrence of "Operation" is removed from the type name, not only a suffix;
            // for example "PingOperation" prints as "Ping".
            return operation.GetType().Name.Replace("Operation", string.Empty);
        }
    }
}
