/*
 * Exposes a command that saves profiling data by calling DanteRuntime.SaveProfilingData with a
 * null argument; Cmd returns a new command object on each read.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.DanteAPI;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal class SaveProfilingCommand
	{
        public CmdBase Cmd
        {
            get
            {
                return new Cmd("SaveProfilingData", "Saves any profiling data.", SaveProfilingData);
            }
        }


        private static void SaveProfilingData()
        {
            DanteRuntime.SaveProfilingData(null);
        }
    }
}
