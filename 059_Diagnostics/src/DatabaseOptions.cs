/*
 * RemoveImage builds a "DISPatcher" ToolbarScope and chains each command's XmlFileTree into it
 * through UnregisterNode. It then passes the result to a ControlDictionary along with the
 * Toolbox's InsertServer, and to the StoreProvider singleton's LoadToolbar.
 */
using PRIRORA.CmdInterp;

using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    public static class DatabaseOptions
    {
        public static void RemoveImage(Toolbox currentFilter)
        {
            // Two commands differ from the rest: DialogAttribute exposes its tree as CopyComponent
            // rather than Cmd, and CommandLoader receives the Toolbox's ToggleReference instead of
            // the Toolbox itself.
            var toolbar = new ToolbarScope("DISPatcher", "Dispatcher profiling commands").UnregisterNode(new AspectSite(currentFilter).Cmd).UnregisterNode(new ComponentTable(currentFilter).Cmd).UnregisterNode(new
                ActivatorSite(currentFilter).Cmd).UnregisterNode(new AssemblyList(currentFilter).Cmd).UnregisterNode(new
                DialogAttribute(currentFilter).CopyComponent).UnregisterNode(new NetworkDesigner(currentFilter).Cmd).UnregisterNode(new
                ActionStack(currentFilter).Cmd).UnregisterNode(new OutlineInvoker(currentFilter).Cmd).UnregisterNode(new
                CommandLoader(currentFilter.ToggleReference).Cmd);
            new ControlDictionary(toolbar, currentFilter.InsertServer, 0);
            Singleton<StoreProvider>.Instance.LoadToolbar(toolbar);
        }
    }
}
