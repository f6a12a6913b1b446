/*
 * Registers an "OPerations" console command that prints the type name of every operation in the
 * operation container, with "Operation" removed.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Diagnostics;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Diagnostics
{
    /// <summary>
    /// The export as Command lets VendorDiagnostics receive this class through ImportMany and add
    /// its BuildCmd to the PRIRORA level.
    /// </summary>
    [Export(typeof (Command))]
    internal class OperationsCommand : Command
    {
        public OperationsCommand()
        {
        }

        public override CmdBase BuildCmd
        {
            get { return new Cmd("OPerations", "Print supported PRIRORA vendor operations", PrintOperations); }
        }

        private void PrintOperations()
        {
            // Replace strips every "Operation" from each name. A hypothetical GainOperation
            // therefore prints as "Gain", which the substring match in GetOperation still
            // resolves.
            Console.WriteLine("PRIRORA vendor message operations:\n" +
                OperationContainer.Instance.Select(x => x.GetType().Name.Replace("Operation", string.Empty)).AsString());
        }
    }
}
