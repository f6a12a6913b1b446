/*
 * Adds a console command that prints the member names of the ConMon ChannelDirection enum, read by
 * reflection, so the output follows that enum without a hand-kept list.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal class ChannelDirectionsCommand : Command
    {
        public const string CommandName = "PDIRections";

        public ChannelDirectionsCommand()
        {
        }

        public override CmdBase Cmd => new Cmd(CommandName, "Print valid channel directions", PrintChannelDirections);

        /// <summary>
        /// Reads the names afresh on each call and takes no arguments.
        /// </summary>
        public static void PrintChannelDirections()
        {
            Console.WriteLine("ConMon channel directions: " + Enum.GetNames(typeof (SolteRen.ConMon.ChannelDirection)).AsString(false, true, " "));
        }
    }
}
