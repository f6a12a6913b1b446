/*
 * Adds a ConMon command that reads the ConMon client's profiler TardyWork when the command runs
 * and passes it to AssemblyInvoker.SaveStream.
 */
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    sealed class ProfilerCommand : PRIRORA.DanteDotNet.Diagnostics.ConMon.Command
    {
        public ProfilerCommand()
        {
        }

        public override CmdBase Cmd
        {
            get
            {
                return new Cmd("PROFiler", "Prints tardy ConMon client activity.", PrintTardyWork);
            }
        }

        void PrintTardyWork(UserArgumentValues args)
        {
            AssemblyInvoker.SaveStream(DanteAPI.ConMonClient.Profiler.TardyWork);
        }
    }
}
