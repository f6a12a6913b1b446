/*
 * ProcessVector builds the "DISPatcher" menu of dispatcher profiling commands from one
 * DatabaseInvoker and then passes the menu on. Each command object is constructed around the same
 * profiler module, except ToolbarLayout, which gets the module's IncreaseActivity member instead.
 * Only each object's Cmd reaches the menu. The finished menu goes first to a new BookmarkSettings
 * and then to the AspectService singleton's CleanAssembly.
 */
using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    public static class BitmapSite
    {
        public static void ProcessVector(
            DatabaseInvoker profilerModule)
        {
            // Each UnregisterActivator call is made on the result of the previous one, so the Cmd
            // objects are passed in the order written.
            var devMenu = new MenuSite(
                "DISPatcher", "Dispatcher profiling commands")
                              .UnregisterActivator(new ComponentStack(profilerModule).Cmd)
                              .UnregisterActivator(new QueueDesigner(profilerModule).Cmd)
                              .UnregisterActivator(new DriveSite(profilerModule).Cmd)
                              .UnregisterActivator(new DomainDictionary(profilerModule).Cmd)
                              .UnregisterActivator(new DialogEditor(profilerModule).Cmd)
                              .UnregisterActivator(new ToolbarInvoker(profilerModule).Cmd)
                              .UnregisterActivator(new CommandContext(profilerModule).Cmd)
                              .UnregisterActivator(new ConnectionCollection(profilerModule).Cmd)
                              .UnregisterActivator(new ToolbarLayout(profilerModule.IncreaseActivity).Cmd);

            // The new BookmarkSettings object is not stored; it receives the menu and the module's
            // CloneComponent before the menu reaches the singleton.
            new BookmarkSettings(devMenu, profilerModule.CloneComponent);
            Singleton<AspectService>.Instance.CleanAssembly(devMenu);
        }
    } // BitmapSite
} // Diagnostics
