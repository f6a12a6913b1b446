/*
 * Registers the DISPatcher command group. ClearLine builds each profiling command from the shared
 * ActivityEventArgs, except PathStream, which receives only its AutoResetter. It chains their
 * PartitionTrees onto one EmulatorProvider, creates a TemplateResolver over that group with the
 * Dispatcher, and hands the group to the AddinEventArgs singleton.
 */
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    public static class SolutionEventArgs
    {
        public static void ClearLine(ActivityEventArgs currentData)
        {
            var dispatcherCommands = new PRIRORA.CmdInterp.EmulatorProvider("DISPatcher", "Dispatcher profiling commands").RebuildDialog(new DeploymentScope(currentData).Cmd).RebuildDialog(new ConfigStream(currentData).Cmd).RebuildDialog(new TreeNodeEditor(currentData).Cmd).RebuildDialog(new AddinLoader(currentData).Cmd).RebuildDialog(new DeviceOptions(currentData).ChangeToolbox).RebuildDialog(new ProjectDesigner(currentData).Cmd).RebuildDialog(new ConnectionDesigner(currentData).Cmd).RebuildDialog(new DatabaseHelper(currentData).Cmd).RebuildDialog(new PathStream(currentData.AutoResetter).Cmd);
            new TemplateResolver(dispatcherCommands, currentData.Dispatcher, 0);

            // Register the dispatcher profiling commands.
            Singleton<AddinEventArgs>.Instance.ClearDockingPane(dispatcherCommands);
        }
    }
}
