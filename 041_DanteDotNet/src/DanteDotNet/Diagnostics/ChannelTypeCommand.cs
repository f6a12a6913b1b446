namespace PRIRORA.DanteDotNet.Diagnostics
{
    using System;

    using PRIRORA.CmdInterp;

    using SolteRen.ConMon;
    using PRIRORA.UtilsLib;
    using PRIRORA.DanteDotNet.Diagnostics.ConMon;

    /// <summary>
    /// The channel type command.
    /// </summary>
    class ChannelTypeCommand : Command
    {
        /// <summary>
        /// The channel type command name.
        /// </summary>
        public const string CommandName = "PCHannels";

        /// <summary>
        /// Initializes a new instance of the ChannelTypeCommand class. 
        /// </summary>
        public ChannelTypeCommand()
        {
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        public override CmdBase Cmd
        {
            get
            {
                return new Cmd(CommandName, "Print valid channel types", PrintChannelTypes);
            }
        }

        /// <summary>
        /// Handle the command.
        /// </summary>
        public static void PrintChannelTypes()
        {
            // Lists the enum member names in quotes, which are the spellings other commands accept
            // as channel types.
            Console.WriteLine("ConMon channel types: " + Enum.GetNames(typeof(ChannelType)).AsString(quoteStrings: true));
        }
    }
}
