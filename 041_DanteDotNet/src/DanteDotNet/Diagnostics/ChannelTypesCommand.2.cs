/*
 * Registers a PCHannels console command that prints every name of the ChannelType enum on one
 * line. It mirrors the channel-directions command except for the enum and the label.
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
        public const string ChannelsCmdName = "PCHannels";

        public ChannelTypesCommand()
        {
        }

        public override CmdBase Cmd => new Cmd(ChannelsCmdName, "Print valid channel types", OnChannelCommand);

        public static void OnChannelCommand()
        {
            Console.WriteLine("ConMon channel types: " + Enum.GetNames(typeof(ChannelType)).AsString(false, true));
        }
    }
}
