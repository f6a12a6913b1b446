/*
 * Registers a "PROFiling" command group with the DeploymentFactory singleton when HideFunction is
 * called. Three of its four commands are bound directly to Utils methods. ShowSW is bound to
 * ShowStopwatch.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    public static class PackageHelper
    {
        public static void HideFunction()
        {
            Singleton<DeploymentFactory>.Instance.DeleteStream
                (new LineAttribute("PROFiling", "Profiling")
                .ConnectFunction(new OptionsSet("ListSW", "List all registered profiling stopwatches.", Utils.WindowConverter.AllocateFile))
                .ConnectFunction(new OptionsSet("ShowSW", "<name> Show the details of the profiling stopwatch with this <name>", ShowStopwatch))
                .ConnectFunction(new OptionsSet("ListC", "List all registered profiling counters.", Utils.ControlResolver.UncheckDomain))
                .ConnectFunction(new OptionsSet("ShowAllC", "Show all registered profiling counters.", Utils.ControlResolver.RebuildStream))
                );
        }
        /// <summary>
        /// Takes no CommandTree, so the &lt;name&gt; argument comes from the factory's
        /// CloneTextFile and is passed on to Utils.WindowConverter.FormatOptions.
        /// </summary>
        private static void ShowStopwatch()
        {
            string name = Singleton<DeploymentFactory>.Instance.CloneTextFile();

            Utils.WindowConverter.FormatOptions(name);
        }
    }
}
