/*
 * Builds the dispatcher profiling command group and registers it. Each helper class is built from
 * the shared profiler options, and its Cmd is added to a group named "DISPatcher". The auto-reset
 * command is built from EditDrive instead. The filled group is then passed to the PathConverter
 * singleton through AddAddin.
 */
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
	{
    public static class ConnectionLoader
        {
        public static void Load( OptionsInfo managedProfiler )
            {
            PartitionSerializer addinCmd = new PartitionSerializer( "DISPatcher", "Dispatcher profiling commands" )
                .CheckMenuItem( new SolutionList( managedProfiler ).Cmd )
                .CheckMenuItem( new OutlineList( managedProfiler ).Cmd )
                .CheckMenuItem( new DockingPaneContext( managedProfiler ).Cmd )
                .CheckMenuItem( new TeltanexService( managedProfiler ).Cmd )
                .CheckMenuItem( new MenuProvider( managedProfiler ).Cmd )
                .CheckMenuItem( new StubOptions( managedProfiler ).Cmd )
                .CheckMenuItem( new EmulatorAttribute( managedProfiler ).Cmd )
                .CheckMenuItem( new NodeScope( managedProfiler ).Cmd )
                .CheckMenuItem( new WindowService( managedProfiler.EditDrive ).Cmd );

            new MenuItemType( addinCmd, managedProfiler.CopyEmulator );

            // Registration comes after the chained calls, so the group handed over already holds
            // all nine commands.
            Singleton<PathConverter>.Instance.AddAddin( addinCmd );
            }
        }
	}
