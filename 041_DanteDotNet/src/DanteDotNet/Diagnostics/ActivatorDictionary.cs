/*
 * Registers a console command that prints the names of every ChannelDirection member on one line.
 * The Cmd property links the command name held in outputDisposed to PrintOutline, which takes no
 * arguments.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
    using System;

    using SolteRen.ConMon;

    using PRIRORA.CmdInterp;
    using PRIRORA.CmdInterp.OutputFormatting;
    using PRIRORA.DanteDotNet;
    using PRIRORA.DanteDotNet.ConMon;
    using PRIRORA.DanteDotNet.Diagnostics.ConMon;
    using PRIRORA.DanteDotNet.Exceptions;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Development-time feature for ad-hoc technical testing.
    /// </summary>
    internal class ActivatorDictionary : Command
    {
        public const string outputDisposed = "PDIRections";

        public ActivatorDictionary() { }

        public override CmdBase Cmd
        {
            get
            {
                return new Cmd(
                    outputDisposed,
                    "Print valid channel directions",
                    PrintOutline);
            }
        }

        public static void PrintOutline()
        {
            // Enum.GetNames returns names in ascending order of the members' values, so the
            // printed order follows the enum's values rather than its declaration order.
            var names = Enum.GetNames(typeof(ChannelDirection));
            Console.WriteLine("ConMon channel directions: " + names.AsString(false, true, @" "));
        }
    }
}
