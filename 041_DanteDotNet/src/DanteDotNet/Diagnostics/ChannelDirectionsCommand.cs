/*
 * Registers a command that prints the name of every ChannelDirection value on one console line.
 * The Cmd property pairs CommandName and a help text with the static print method, which takes no
 * arguments.
 */
using System;
using System.Diagnostics;

using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.DanteDotNet.Network;
using PRIRORA.UtilsLib;

using SolteRen.ConMon;

using Debug = System.Diagnostics.Debug;
using TraceEventType = System.Diagnostics.TraceEventType;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    using PRIRORA.DanteDotNet.Diagnostics.ConMon;

    class ChannelDirectionsCommand :
        Command
    {
        public
        const
        string CommandName = "PDIRections";

        public ChannelDirectionsCommand()
        { }

        public override CmdBase Cmd
        {
            get { return new Cmd(CommandName,
                                 @"Print valid channel directions",
                                 PrintChannelDirections); }
        }

        public static
        void
        PrintChannelDirections()
        {
            // Enum.GetNames orders the names by their underlying values, so the output follows the
            // values rather than the declaration order.
            Console.WriteLine(
                "ConMon channel directions: " + 
                Enum.GetNames(typeof(ChannelDirection)).AsString());
        }
    }
}
