/*
 * Registers a "PROFiling" command group on the shared PageLoader with four commands for listing
 * and showing profiling stopwatches and counters. Three commands point directly at
 * DeploymentInvoker and DialogLoader handlers. ShowSW goes through ChangeCondition, which passes
 * the result of PageLoader.DisposeActivity to DeploymentInvoker.CleanStub.
 */
using System.Collections.Generic;
using PRIRORA.CmdInterp.ServerType;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    public static class PaneHelper
    {
        #region Public Methods
        public static void ReplaceCondition()
        {
            // The chained BatchBuildNetwork calls add all four commands before the group is handed
            // to SplitQueue in a single call.
            Singleton<PageLoader>.Instance.SplitQueue(new ConnectionStream("PROFiling", "Profiling")
                .BatchBuildNetwork(new DeploymentSerializer("ListSW", "List all registered profiling stopwatches.", DeploymentInvoker.CleanCommand))
                .BatchBuildNetwork(new DeploymentSerializer("ShowSW", "<name> Show the details of the profiling stopwatch with this <name>", ChangeCondition))
                .BatchBuildNetwork(new DeploymentSerializer("ListC", "List all registered profiling counters.", DialogLoader.ViewAction))
                .BatchBuildNetwork(new DeploymentSerializer("ShowAllC", "Show all registered profiling counters.", DialogLoader.ExitMethod))
                );
        }
        #endregion Public Methods

        #region Private Methods (1)
        static void ChangeCondition()
        {
            DeploymentInvoker.CleanStub(
                Singleton<PageLoader>.Instance.DisposeActivity());
        }
        #endregion Private Methods
    }
}
