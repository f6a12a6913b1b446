/*
 * Exposes a command that prints runtime profile statistics; each read of Cmd builds a new command
 * object bound to PrintProfileData.
 */
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.DanteAPI;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal class ProfileCommand
	{
        public CmdBase Cmd
        {
            get
            {
                return new Cmd("PROFile", "Prints Dante runtime profile statistics.", PrintProfileData);
            }
        }

        private void PrintProfileData()
        {
            DanteRuntime.PrintProfileData();
        }
    }
}
