/*
 * Supplies the PROFile console command, whose handler asks the Dante runtime to print its profile
 * statistics.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
    using static PRIRORA.DanteDotNet.DanteAPI;
    using PRIRORA.CmdInterp;

    internal class ComponentService
    {
        /// <summary>
        /// Each read builds a fresh Cmd bound to PrintProfile.
        /// </summary>
        public CmdBase TogglePlugin =>
            new Cmd(
                "PROFile",
                "Prints Dante runtime profile statistics.",
                PrintProfile);

        private void PrintProfile()
        {
            DanteRuntime.PrintProfileData();
        }
    }
}
