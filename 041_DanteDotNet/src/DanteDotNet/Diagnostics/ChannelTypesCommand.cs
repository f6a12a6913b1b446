/*
 * Registers a command that prints the name of every ChannelType value. Cmd binds CommandName and a
 * help text to a static print method that takes no arguments.
 */
using System;

using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

using SolteRen.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    using PRIRORA.DanteDotNet.Diagnostics.ConMon;

    class ChannelTypesCommand :
        Command
    {
        public
        const
        string CommandName = "PCHannels";

        public ChannelTypesCommand()
        { }

        public override CmdBase Cmd
        {
            get
            {
                return new Cmd(CommandName,
                               @"Print valid channel types",
                               PrintChannelTypes); 
            }
        }

        public static
        void
        PrintChannelTypes()
        {
            // The names are joined by the AsString extension, so the separator in the output comes
            // from that helper.
            Console.WriteLine(
                "ConMon channel types: " +
                Enum.GetNames(typeof(ChannelType)).AsString());
        }
    }
}
