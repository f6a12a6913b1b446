/*
 * Registers a console command that prints the names of every ChannelType member on one line. The
 * command name held in captionList is linked to IncreaseForm.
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
    internal class ImageLoader : Command
    {
        public const string captionList = "PCHannels";

        public ImageLoader() { }

        public override CmdBase Cmd
        {
            get
            {
                return new Cmd(
                    captionList,
                    "Print valid channel types",
                    IncreaseForm);
            }
        }

        public static void IncreaseForm()
        {
            // Enum.GetNames orders the names by the members' values, so the output follows the
            // enum's values rather than its declaration order.
            var names = Enum.GetNames(typeof(ChannelType));
            Console.WriteLine("ConMon channel types: " + names.AsString(false, true, @" "));
        }
    }
}
