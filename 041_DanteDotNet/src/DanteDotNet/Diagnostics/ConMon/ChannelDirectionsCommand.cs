/*
 * Provides a console command, exported as a Command so composition can collect it, that prints
 * every name defined by the ChannelDirection enumeration.
 */
namespace PRIRORA.DanteDotNet.Diagnostics.ConMon
{
    using System;
    using System.ComponentModel.Composition;

    using SolteRen.ConMon;

    using PRIRORA.CmdInterp;
    using PRIRORA.DanteDotNet.Diagnostics.ConMon;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// The channel directions command.
    /// </summary>
    [Export(typeof(Command))]
    internal class ChannelDirectionsCommand : Command
    {
        #region Constants

        /// <summary>
        /// The cmd name.
        /// </summary>
        public const string idAvailable = "PDIRections";

        #endregion

        #region Properties

        /// <summary>
        /// Gets the cmd.
        /// </summary>
        public override CmdBase Cmd
        {
            get
            {
                // A new Cmd is built on each read of this property, and it declares no argument
                // definitions, so the handler is the parameterless PrintChannelDirections.
                return new Cmd(idAvailable, "Print valid channel directions", PrintChannelDirections);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The print channel directions.
        /// </summary>
        public static void PrintChannelDirections()
        {
            // Enum.GetNames returns the names ordered by their underlying values, so a member
            // added to ChannelDirection shows up here with no change to this method.
            Console.WriteLine(
                "ConMon channel directions: "
                + Enum.GetNames(typeof(ChannelDirection)).AsString());
        }

        #endregion
    }
}
