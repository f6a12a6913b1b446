using PRIRORA.CmdInterp;
using static PRIRORA.DanteDotNet.DanteAPI;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// An object that holds a specific implementation for specific Dante commands.
    /// </summary>
    internal class RuntimeProfileCommands
    {
        /// <summary>
        /// Construct an empty instance.
        /// </summary>
        public RuntimeProfileCommands() { }

        /// <summary>
        /// Use Dante's API for a runtime profile data display to console.
        /// </summary>
        public CmdBase ProfileCmd => new Cmd(
            "PROFile", 
            "Prints Dante runtime profile statistics.",
            PrintProfile);

        /// <summary>
        /// The bare-bones functionality to show the profile data.
        /// </summary>
        private void PrintProfile()
        {
            // Output goes wherever DanteRuntime prints it; this command adds no formatting of its
            // own.
            DanteRuntime.PrintProfileData();
        }
    }
}
