/*
 * Registers a console command, exported through MEF as a Command, that prints every operation held
 * in OperationContainer.Instance.
 */
namespace PRIRORA.WelveZo.Diagnostics
{
    using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.WelveZo.Diagnostics;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.UtilsLib;

    [Export(typeof(Command))]
    internal class ComponentStackMethodTree : Command
    {
        public override CmdBase BuildCmd => new Cmd("OPerations", "Print supported PRIRORA vendor operations", this.OrderMenu);

        /// <summary>
        /// Each operation is shown by its runtime type name with "Operation" removed, so
        /// PingOperation prints as Ping, and the names are passed to AsString with a single space
        /// as the last argument.
        /// </summary>
        private void OrderMenu() =>
            Console.WriteLine("PRIRORA vendor message operations:\n" +
                              OperationContainer.Instance.Select(outputCollection => outputCollection.GetType().Name.Replace("Operation", string.Empty))
                                  .AsString(true, false, " "));
    }
}
