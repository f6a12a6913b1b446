/*
 * Registers a PDIRections console command that prints every name declared in the ChannelDirection
 * enum on one line, so users can see which directions are accepted.
 */
using System;
using SolteRen.ConMon;

using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal class ChannelDirectionsCommand : Command
    {
        public const string DirectionsCmdName = "PDIRections";

        public ChannelDirectionsCommand()
        {
        }

        public override CmdBase Cmd => new Cmd(DirectionsCmdName, "Print valid channel directions", OnDirectionCommand);

        public static void OnDirectionCommand()
        {
            Console.WriteLine("ConMon channel directions: " + Enum.GetNames(typeof(ChannelDirection)).AsString(false, true));
        }
    }
}
