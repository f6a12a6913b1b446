using PRIRORA.DanteDotNet.DanteAPI;
using PRIRORA.CmdInterp;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// Contains commands for the Dante run-time profiling.
    /// </summary>
    internal class RuntimeProfileCommands
    {
        public RuntimeProfileCommands()
        {
        }

        /// <summary>
        /// Create and return the "PROFILE" command, which prints
        /// Dante runtime profile statistics
        /// </summary>
        public CmdBase ProfileCmd
        {
            get
            {
                // A new Cmd is built on every read of this property. In the name "PROFile" the
                // capitals mark the abbreviated form of the command.
                return new Cmd("PROFile", "Prints Dante runtime profile statistics.", PrintProfile);
            }
        }

        /// <summary>
        /// Prints through DanteRuntime. The command itself takes no arguments.
        /// </summary>
        private void PrintProfile()
        {
            DanteRuntime.PrintProfileData();
        }
    }
}
