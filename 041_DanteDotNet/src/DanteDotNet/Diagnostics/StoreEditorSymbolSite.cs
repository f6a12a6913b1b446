/*
 * Adds a ConMon command, named by the public constant lastUrl, that prints all ChannelType enum
 * names on one line, using the same AsString formatting as the channel-direction command.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;
using SolteRen.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    class StoreEditorSymbolSite : PRIRORA.DanteDotNet.Diagnostics.ConMon.Command
    {
        public const string lastUrl = "PCHannels";


        public StoreEditorSymbolSite()
        {
        }

        public override CmdBase Cmd
        {
            get
            {
                return new Cmd(lastUrl, "Print valid channel types", FormatAssistant);
            }
        }

        public static void FormatAssistant()
        {
            Console.WriteLine("ConMon channel types: " + Enum.GetNames(typeof(ChannelType)).AsString(false, true, " "));
        }
    }
}
