/*
 * Adds a console command that prints the member names of the ConMon ChannelType enum, read by
 * reflection each time it runs, so new enum members appear without any change here.
 */
using System;
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal class ChannelTypesCommand : Command
    {
        public const string CommandName = "PCHannels";

        public ChannelTypesCommand()
        {
        }

        public override CmdBase Cmd => new Cmd(CommandName, "Print valid channel types", PrintChannelTypes);

        public static void PrintChannelTypes()
        {
            Console.WriteLine("ConMon channel types: " + Enum.GetNames(typeof (ChannelType)).AsString(false, true, " "));
        }
    }
}
