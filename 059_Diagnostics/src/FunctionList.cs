/*
 * Registers a "PROFiling" command group with four subcommands, ListSW, ShowSW, ListC and ShowAllC,
 * each bound through BuilderResolver to a parameterless handler. Only ShowSW uses a handler from
 * this class, ChangePath, which takes the string returned by ConnectDatabase and passes it to
 * AspectFactory.SelectDrive.
 */
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    public static class FunctionList
    {
        /// <name>PROFiling</name>
        /// <caption>Profiling</caption>
        /// <autogen>true</autogen>
        /// <group>Diagnostics</group>
        /// <usage>PROF -- Profiling to be done in Diagnostics</usage>
        /// <description>
        /// This is a command to manage profiling/tracing of an application in the Diagnostics library.
        /// </description>
        public static void InsertLine()
        {
            Singleton<ProjectTree>.Instance.ToggleTemplate(new DeploymentList("PROFiling", "Profiling")
                .EditImage(new CommandService("ListSW",
                    "List all registered profiling stopwatches.", new BuilderResolver(AspectFactory.ClearPackage)))
                .EditImage(new CommandService("ShowSW",
                    "<name> Show the details of the profiling stopwatch with this <name>", new BuilderResolver(
                        ChangePath)))
                .EditImage(new CommandService("ListC",
                    "List all registered profiling counters.", new BuilderResolver(DockingPaneLoader.QuoteCondition)))
                .EditImage(new CommandService("ShowAllC",
                    "Show all registered profiling counters.", new BuilderResolver(DockingPaneLoader.ViewTextFile))));
        }

        private static void ChangePath()
        {
            // ShowSW's help text expects a <name> argument, but the handler takes no parameters,
            // so its string comes from ConnectDatabase instead.
            string config = Singleton<ProjectTree>.Instance.ConnectDatabase();
            AspectFactory.SelectDrive(config);
        }
    }
}
