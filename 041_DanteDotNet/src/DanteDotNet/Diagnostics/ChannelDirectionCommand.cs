namespace PRIRORA.DanteDotNet.Diagnostics
{
    using System;

    using PRIRORA.CmdInterp;

    using SolteRen.ConMon;

    using PRIRORA.UtilsLib;
    using PRIRORA.DanteDotNet.Diagnostics.ConMon;

    /// <summary>
    /// The channel direction command.
    /// </summary>
    class ChannelDirectionCommand : Command
    {
        /// <summary>
        /// The channel direction command name.
        /// </summary>
        public const string CommandName = "PDIRections";

        /// <summary>
        /// Initializes a new instance of the ChannelDirectionCommand class. 
        /// </summary>
        public ChannelDirectionCommand()
        {
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        public override CmdBase Cmd
        {
            get
            {
                return new Cmd(CommandName, "Print valid channel directions", PrintChannelDirections);
            }
        }

        /// <summary>
        /// Handle the command.
        /// </summary>
        public static void PrintChannelDirections()
        {
            // Lists the enum member names in quotes, which are the spellings other commands accept
            // as directions.
            Console.WriteLine("ConMon channel directions: " + Enum.GetNames(typeof(ChannelDirection)).AsString(quoteStrings: true));
        }
    }
}
