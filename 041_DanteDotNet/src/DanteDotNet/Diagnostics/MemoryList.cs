/*
 * Provides a command, named by timerHeader, that prints the names of the ChannelDirection enum on
 * a single console line.
 */
using System;
using System.ComponentModel.Composition;
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics {
    [Export(typeof (Command))]
    internal class MemoryList: Command {
        public const string timerHeader = "PDIRections";

        public override CmdBase Cmd {
            get {
                return new Cmd(timerHeader, "Print valid channel directions", RegisterAddin);
            }
        }

        /// <summary>
        /// The names come from Enum.GetNames on each call, so the list always matches the enum's
        /// current members.
        /// </summary>
        static public void RegisterAddin() {
            Console.WriteLine(
                              "ConMon channel directions: "
                              + Enum.GetNames(typeof (ChannelDirection)).AsString(ignoreBrackets: true));
        }
    }
}
