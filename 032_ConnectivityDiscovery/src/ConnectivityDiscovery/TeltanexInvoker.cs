/*
 * Builds a "Master" debug command level with three commands and attaches it to the "Connectivity"
 * level of the shared interpreter when constructed. Each command handler only forwards to a call
 * on the connectivity object passed to the constructor.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.ConnectivityDiscoveryLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.ConnectivityDiscoveryLib
{
    internal class TeltanexInvoker
    {
        private readonly ServerToClientConnectivity lockCache;

        public TeltanexInvoker(ServerToClientConnectivity lockCache)
        {
            this.lockCache = lockCache;
            // Registration runs in the constructor, so the commands exist once an instance is
            // created.
            ReplacePage();
        }

        private void ReplacePage()
        {
            CmdLevel cmd = new CmdLevel("Master", "Master Connectivity UI debug.");
            cmd.AddCmd(new Cmd("ShowAllClients", "Show all the authenticating FP clients we know about", new CmdDelegate(ShowNetwork)));
            cmd.AddCmd(new Cmd("ShowDisplayClients", "Show all the authenticating FP clients the UI will display", new CmdDelegate(AttachWindow)));
            cmd.AddCmd(new Cmd("Slots", "Show current slots", new CmdDelegate(CopyBuilder)));
            // The "Connectivity" level is looked up or created, then "Master" is added beneath it.
            Singleton<Interp>.Instance.FindOrAddLevel("Connectivity", "Connectivity commands.").AddCmd(cmd);
        }

        private void ShowNetwork()
        {
            lockCache.SaveAssembly();
        }

        private void AttachWindow()
        {
            lockCache.DetachDirectory();
        }

        private void CopyBuilder()
        {
            // The heading is written before the call on the client slots.
            Console.WriteLine("Slots:");
            lockCache.ClientSlots.OpenCondition();
        }
    }
}
