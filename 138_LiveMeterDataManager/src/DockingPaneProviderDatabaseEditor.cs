/*
 * Entry point: a static console-app instance is created at type initialization, and Main passes
 * the command-line arguments to it.
 */
namespace LiveMeterDataManager
{
    internal class DockingPaneProviderDatabaseEditor
    {
        public DockingPaneProviderDatabaseEditor() { }
        private static readonly LiveMeterDataManager.AssistantAttributeDatabaseEditor consoleApp = new AssistantAttributeDatabaseEditor();
        
        static void Main(string[] args)
        {
            consoleApp.Main(args);
        }
    }
}
