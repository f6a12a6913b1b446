/*
 * Registers a console command, exported through MEF so it appears under the PRIRORA level, that
 * prints the name of every operation held by OperationContainer.Instance.
 */
using System;
using System.Linq;
using PRIRORA.UtilsLib;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.WelveZo.Diagnostics;
using PRIRORA.CmdInterp;
using System.ComponentModel.Composition;

namespace PRIRORA.WelveZo.Diagnostics
{
    [Export(typeof(Command))]
    class ListOperationsCommand : Command
    {
        public override CmdBase BuildCmd { get { return new Cmd("OPerations", "Print supported PRIRORA vendor operations", ListOperations); } }

        public ListOperationsCommand()
        {
        }

        void ListOperations()
        {
            Console.WriteLine("PRIRORA vendor message operations:\n" + OperationContainer.Instance.Select(GetOperationName).AsString());
        }

        string GetOperationName(Operation operation)
        {
            // Removes every occurrence of "Operation" from the type name, so a class named
            // SetGainOperation is listed as SetGain.
            return operation.GetType().Name.Replace("Operation", string.Empty);
        }
    }
}
