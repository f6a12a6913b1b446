/*
 * Starts, supervises and stops a set of applications described by the deployment XML, through a
 * single lazily created instance reached via ChangeReference. The constructor chooses between
 * being controlled through a Pelberia service manager or controlling other machines through
 * Pelberia, based on machine rank and console state. It also hooks power-mode changes and disk
 * insertion, and registers the interpreter commands. ShowResource first calls RegisterNetwork to
 * clear any earlier run, then creates the ControlContext service, builds one ActionInfo per
 * accepted XML element and starts the autostart ones. Exit requests from the service or from
 * Pelberia raise optionsHeader, and RegisterNetwork runs the ordered stop sequence. Most of these
 * paths take lock(this), because they all share monitoredApps, service and allowAttach.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.IO;
using PRIRORA.TalbeVik.Platform.FileSystem;
using PRIRORA.TalbeVik;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.TempestUtils;
using PRIRORA.ScreenConfigurationLib;
using PRIRORA.TalbeVik.Initialisation;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.SystemStartSequencerPelberiaLib;
using System.Threading;
using PRIRORA.UtilsLib;
using Microsoft.Win32;
using System.Diagnostics;
using PRIRORA.UtilsLib.Platform;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.Severity;
using PRIRORA.Diagnostics;

namespace SystemStartSequencer
{
	/// <summary>
	/// Its only constructor is private and is run by the Lazy field, so each process has at most
	/// one instance, obtained through ChangeReference.
	/// </summary>
	public class RegistryCollection : IDisposable
	{
		/// <summary>
		/// This trace source is shared by every method here, and at SourceLevels.Information it
		/// passes Information, Warning, Error and Critical events.
		/// </summary>
		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource( @"StartSequencer", SourceLevels.Information );

		/// <summary>
		/// These immutable event arguments for optionsHeader carry two flags that are fixed at
		/// construction.
		/// </summary>
		public class MethodStack : EventArgs
		{
			private readonly bool isShutdownAfterExit;
			private readonly bool isRemoteShutdown;

			public MethodStack( bool shutdownAfterExit, bool remoteShutdown )
			{
				isShutdownAfterExit = shutdownAfterExit;
				isRemoteShutdown = remoteShutdown;
			}

			public bool ShutdownAfterExit
			{
				get { return isShutdownAfterExit; }
			}

			public bool RemoteShutdown
			{
				get { return isRemoteShutdown; }
			}
		}

		/// <summary>
		/// This event is raised only by RaiseShutdownRequested, which is used for both the service
		/// exit path and the Pelberia exit path; subscribers receive a MethodStack telling which
		/// kind of request it was.
		/// </summary>
		public event EventHandler<MethodStack> optionsHeader;

		private const bool DefaultAllowAttach = false;

		/// <summary>
		/// This list is filled by ShowResource and cleared at the end of RegisterNetwork when it
		/// holds any apps. FindApp searches it by ExtractAspect and returns the first match, so a
		/// duplicate id shadows any later entry with the same id.
		/// </summary>
		private readonly List<ActionInfo> monitoredApps;
		/// <summary>
		/// Set only for rank Remote, or for rank None when not on a console, so it stays null on
		/// other stations and every use goes through ?. calls.
		/// </summary>
		private readonly SystemStartSequencerPelberiaServiceManager pelberiaServiceManager;
		/// <summary>
		/// Set only for rank Server, or for rank None when on a console or pretending to be. For a
		/// given rank and console state, the two constructor tests choose at most one of the two
		/// Pelberia fields.
		/// </summary>
		private readonly SystemStartSequencerPelberia pelberia;

		/// <summary>
		/// Created by ShowResource and disposed and set to null at the end of RegisterNetwork, so
		/// it is null both before the first start and after any stop; most callers therefore check
		/// it for null first.
		/// </summary>
		private ControlContext service;
		/// <summary>
		/// Assigned inside RegisterCommands, which the constructor runs, so it already exists when
		/// ShowResource adds each app's commands beneath it.
		/// </summary>
		private CmdLevel monitorCmdLevel;
		/// <summary>
		/// Written by the OnClosePercentage callback and polled by
		/// WaitForProcessesCleanShutdownTasks, which resets it to 0 before it starts waiting.
		/// </summary>
		private int closePercentage;
		/// <summary>
		/// Starts false and changes only through the AllowAttach command. Each ActionInfo gets a
		/// copy when it is created, and SetAllowAttach pushes every change to the existing apps.
		/// </summary>
		private bool allowAttach;
		/// <summary>
		/// Set by BatchBuildDialog, and passed into IncreaseForm the next time ShowResource creates
		/// the service.
		/// </summary>
		private string serviceOption;

		/// <summary>
		/// Each setup stage has its own try block, so a Pelberia failure is logged and the list,
		/// the power hook and the disk hook are still set up.
		/// </summary>
		private RegistryCollection()
		{
			try
			{
				// If we have rank None we're going to bring up Pelberia Clients so we can be controlled 
				// - unless WE have been asked to do the controlling (flag maybe passed when started from Pelberia).
				if( ( NetworkGroupManager.Instance.GetMachineRank() == MachineRank.Remote )
					|| ( NetworkGroupManager.Instance.GetMachineRank() == MachineRank.None && !PRIRORA.TempestUtils.ProcessUtil.IsOnAConsole && !PRIRORA.TempestUtils.ProcessUtil.PretendOnAConsole ) )
				{
					traceSource.TraceEvent( TraceEventType.Information, 0, @"Constructor: Start Pelberia Service So We Can Be Controlled." );
					// Both Pelberia handlers below are attached only in this branch, so exit and
					// stack-dump requests from Pelberia arrive only on the stations that create
					// the manager.
					pelberiaServiceManager = new SystemStartSequencerPelberiaServiceManager();
					pelberiaServiceManager.Service.ExitRequested += OnPelberiaExitRequested;
					pelberiaServiceManager.Service.StackDumpRequested += OnPelberiaStackDumpRequested;
				}
				// ... otherwise, if we have a machine with the DIP switch at None and we're on the console of that machine (or, when debugging in Visual Studio we have pretend 
				// on a console) then bring up the Pelberia Service so we can control other machines.
				if( ( NetworkGroupManager.Instance.GetMachineRank() == MachineRank.Server )
					|| ( NetworkGroupManager.Instance.GetMachineRank() == MachineRank.None && ( PRIRORA.TempestUtils.ProcessUtil.IsOnAConsole || PRIRORA.TempestUtils.ProcessUtil.PretendOnAConsole ) ) )
				{
					traceSource.TraceEvent( TraceEventType.Information, 0, @"Constructor: Start Pelberia So We Can Control." );
					pelberia = new SystemStartSequencerPelberia();
				}
			}
			catch( Exception e )
			{
				traceSource.TraceEvent( TraceEventType.Error, 0, @"Constructor: Got exception setting up Pelberia: {0}", e );
			}

			try
			{
				traceSource.TraceEvent( TraceEventType.Information, 0, @"Constructor: Current directory: " + Directory.GetCurrentDirectory() );
				traceSource.TraceEvent( TraceEventType.Information, 0, @"Constructor: Executable directory: " + PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory );

				monitoredApps = new List<ActionInfo>();

				// Make sure we can deal properly if the power state changes.
				SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;
			}
			catch( Exception e )
			{
				traceSource.TraceEvent( TraceEventType.Error, 0, @"Constructor: Got exception: {0}", e );
			}

			// Register with Disk Manager
			try
			{
				var dm = FileSystemFuncs.DiskMgr;
				// After this, the disk manager calls CheckCopyCurrentRun with the root path of
				// every newly added disk.
				dm.DiskAddHandler += CheckCopyCurrentRun;
			}
			catch( Exception e )
			{
				traceSource.TraceEvent( TraceEventType.Error, 0, @"Constructor: Error registering with Disk Manager: {0}", e );
			}


			// Checks this is set up properly
			RegisterCommands();
		}

		public static RegistryCollection ChangeReference
		{
			// The first access runs the private constructor, and Lazy's default thread-safety mode
			// ensures it runs once even when several threads race to be first.
			get
			{
				return instance.Value;
			}
		}
		private static readonly Lazy<RegistryCollection> instance =
			new Lazy<RegistryCollection>( () => new RegistryCollection() );

		/// <summary>
		/// Works in two passes, calling RemoveVector on every app before calling SearchForm on any
		/// of them; going by the trace text, every dump is started before any of them is waited on.
		/// Each call has its own try, so one failing app does not block the others. Callers invoke
		/// this only when allowAttach is true.
		/// </summary>
		private void AttachAndGetStackDumps()
		{
			foreach( ActionInfo info in monitoredApps )
			{
				try
				{
					info.DisconnectStub.RemoveVector();
				}
				catch( Exception e )
				{
					traceSource.TraceEvent( TraceEventType.Error, 0, @"AttachAndGetStackDumps: exception starting stack dump: {0}", e );
				}
			}

			foreach( ActionInfo info in monitoredApps )
			{
				try
				{
					info.DisconnectStub.SearchForm();
				}
				catch( Exception e )
				{
					traceSource.TraceEvent( TraceEventType.Error, 0, @"AttachAndGetStackDumps: exception waiting and writing stack dump: {0}", e );
				}
			}
		}

		/// <summary>
		/// Sends LoadPane to every app whose PrintGroup is true (ListApps labels that flag
		/// IsRunning), then waits for them out of one shared time budget.
		/// </summary>
		private void AskAppsToStackDump()
		{
			traceSource.TraceEvent( TraceEventType.Information, 0, @"AskAppsToStackDump: Asking {0} apps to Dump Stack info.", monitoredApps.Count );

			lock( this )
			{
				foreach( ActionInfo item in monitoredApps )
				{
					try
					{
						if( item.PrintGroup )
						{
							service.LoadPane( item.ExtractAspect );
						}
					}
					catch( Exception e )
					{
						traceSource.TraceEvent( TraceEventType.Error, 0, @"AskAppsToStackDump: exception waiting and writing stack dump: {0}", e );
					}
				}

				// Wait for them to complete...
				var startTime = Environment.TickCount;
				// The 30000 ms budget is shared by all the waits. For example, if the first
				// NavigateVector call takes 12000 ms, the next one may wait at most 18000 ms, and
				// once the budget reaches zero the remaining apps are not waited on at all. This
				// wait loop visits every app, not only the ones that were sent LoadPane.
				var remainingticks = 30000;
				foreach( ActionInfo item in monitoredApps )
				{
					if( remainingticks > 0 )
					{
						try
						{
							var waitStart = Environment.TickCount;
							service.NavigateVector( item.ExtractAspect, remainingticks );
							remainingticks -= Environment.TickCount - waitStart;
						}
						catch( Exception e )
						{
							traceSource.TraceEvent( TraceEventType.Error, 0, @"AskAppsToStackDump: exception waiting and writing stack dump: {0}", e );
						}
					}
				}

				traceSource.TraceEvent( TraceEventType.Information, 0, $@"AskAppsToStackDump: waited {Environment.TickCount - startTime}ms for apps to stack dump." );
			}
		}

		// When we find an appropriate disk, it means we a) ask all our apps to stack dump, b) get a stack dump of our stack, c) wait for all that output to get out, and d) copy all our log files onto the disk in a folder called Begbroke.
		private void CheckCopyCurrentRun( string disk )
		{
			try
			{
				traceSource.TraceEvent( TraceEventType.Information, 0, @"CheckCopyCurrentRun: disk ""{0}"" has been added.", disk );
				var path = Path.Combine( disk, @"Begbroke" );
				if( Directory.Exists( path ) )
				{
					traceSource.TraceEvent( TraceEventType.Information, 0, @"CheckCopyCurrentRun: found dir ""{0}"" on disk.", path );
					try
					{
						AskAppsToStackDump();
					}
					catch( Exception e )
					{
						traceSource.TraceEvent( TraceEventType.Error, 0, @"CheckCopyCurrentRun: error asking apps to stack dump: {0}", e );
					}
					// Attaching is optional and happens only when allowAttach is set; the requests
					// sent by AskAppsToStackDump above go out regardless.
					if( allowAttach )
					{
						try
						{
							lock( this )
							{
								AttachAndGetStackDumps();
							}
						}
						catch( Exception e )
						{
							traceSource.TraceEvent( TraceEventType.Error, 0, @"CheckCopyCurrentRun: error attaching and stack dumping: {0}", e );
						}
					}

					var startTime = Environment.TickCount;

					// Waits up to 30000 ms for trace output to finish, so the log files copied
					// below already contain the dump output produced above.
					TelnetAndSeverityInit.WaitForOutputToComplete( 30000 );

					var endTime = Environment.TickCount;

					traceSource.TraceEvent( TraceEventType.Information, 0, @"CheckCopyCurrentRun: Waited {0} for output to be output", endTime - startTime );

					var ssLogDir = new DirectoryInfo( SystemFilePaths.CurrentLogFileDir );
					if( !ssLogDir.Exists )
					{
						traceSource.TraceEvent( TraceEventType.Error, 0, @"CheckCopyCurrentRun: cannot find log files." );
					}
					else
					{
						// Each insertion gets its own timestamped subfolder at one-second
						// resolution; two insertions within the same second share a folder.
						path = Path.Combine( path, DateTime.Now.ToString( "yyyy-MM-dd_HH-mm-ss" ) );
						if( !Directory.Exists( path ) )
						{
							Directory.CreateDirectory( path );
						}
						// Only .log and .zip files are copied, and the comparison is ordinal, so a
						// file ending in ".LOG" is skipped.
						foreach( FileInfo fi in ssLogDir.EnumerateFiles().Where( p => p.Extension == ".log" || p.Extension == ".zip" ) )
						{
							try
							{
								var newPath = Path.Combine( path, fi.Name );
								// Files that already exist are left alone; CopyTo without the
								// overwrite flag would throw on them anyway, and that exception
								// would be logged as a warning.
								if( !File.Exists( newPath ) )
								{
									fi.CopyTo( newPath );
								}
							}
							catch( Exception e )
							{
								traceSource.TraceEvent( TraceEventType.Warning, 0, @"CheckCopyCurrentRun: cannot move log file {0} with {1}", fi.FullName, e );
							}
						}
					}
				}
			}
			catch( Exception e )
			{
				traceSource.TraceEvent( TraceEventType.Error, 0, @"CheckCopyCurrentRun: error backing up current log files: {0}", e );
			}

		}

		/// <summary>
		/// Builds the StartSequencer command level and adds it to the interpreter. The MONitor
		/// level is kept in monitorCmdLevel so that each app can register its own commands under it
		/// later.
		/// </summary>
		private void RegisterCommands()
		{
			CmdLevel diagnosticsLevel = new CmdLevel( "StartSequencer", "Start Sequencer Diagnostics" );
			diagnosticsLevel.AddCmd( new Cmd( "StackDump", @"<appId> Use Stackdump.exe to dump app's stack to our logfile", StackDumpApp,
				new MandatoryArgument( "appid", "Application ID" ) ) );
			diagnosticsLevel.AddCmd( new Cmd( "STats", @"Show stats for all apps", ShowStats ) );
			diagnosticsLevel.AddCmd( new Cmd( "AllowAttach", @"[allow t/f] Set/show if we're allowed to attach and get a stack dump using StackDump.exe", SetAllowAttach,
				new OptionalArgument( "allow", @"Are we allowed to attach and get a stack up using StackDump.exe?" ) ) );
			diagnosticsLevel.AddCmd( new Cmd( "List", @"List the apps' IDs &c.", ListApps ) );
			diagnosticsLevel.AddCmd( monitorCmdLevel = new CmdLevel( "MONitor", @"Process monitor commands - change how an individual app is managed." ) );

			Singleton<Interp>.Instance.AddCmd( diagnosticsLevel );
		}

		/// <summary>
		/// The printed labels differ from the property names: StartDelay shows BuildSolution and
		/// IsRunning shows PrintGroup.
		/// </summary>
		private void ListApps()
		{
			Console.WriteLine( @"Listing all applications controlled by the System Start Sequencer:" );
			foreach( ActionInfo info in monitoredApps )
			{
				Console.WriteLine();
				Console.WriteLine( @"ID: {0}", info.ExtractAspect );
				Console.WriteLine( @"    AllowAttchAndGetStackDump: {0}", info.AllowAttchAndGetStackDump );
				Console.WriteLine( @"    RestartOnCritical: {0}", info.RestartOnCritical );
				Console.WriteLine( @"    RestartOnUnresponsive: {0}", info.RestartOnUnresponsive );
				Console.WriteLine( @"    StartDelay {0}", info.BuildSolution );
				Console.WriteLine( @"    IsRunning {0}", info.PrintGroup );
			}
		}

		/// <summary>
		/// When no argument is given, the current value is only printed. When one is given, the
		/// field is updated and copied to every existing ActionInfo, and apps created later pick it
		/// up through their constructor.
		/// </summary>
		private void SetAllowAttach( UserArgumentValues argValues )
		{
			if( argValues.ArgumentIsPresent( "allow" ) )
			{
				argValues.GetBoolValueForArgument( "allow", out allowAttach );
				foreach( var info in monitoredApps )
				{
					info.AllowAttchAndGetStackDump = allowAttach;
				}
			}
			Console.WriteLine( @"Allow attach and stack dump is set to {0}", allowAttach );
		}

		/// <summary>
		/// Runs the same two steps as AttachAndGetStackDumps, but for one app only, and it does not
		/// check allowAttach. It refuses whenever the service is null, which is before start or
		/// after stop.
		/// </summary>
		private void StackDumpApp( UserArgumentValues argValues )
		{
			if( service == null )
			{
				Console.WriteLine( @"No System Start Sequencer Service." );
				return;
			}

			string appId;
			argValues.GetValueForArgument( @"appid", out appId );

			ActionInfo info = FindApp( appId );
			if( info != null )
			{
				info.DisconnectStub.RemoveVector();
				info.DisconnectStub.SearchForm();
			}
			else
			{
				Console.WriteLine( @"Cannot find monitor for app with ID {0}", appId );
			}
		}

		/// <summary>
		/// The whole loop is inside one try, so an exception from one app ends the listing for the
		/// apps after it.
		/// </summary>
		private void ShowAllMemoryStats()
		{
			try
			{
				foreach( ActionInfo info in monitoredApps )
				{
					info.DisconnectStub.ClonePane();
					Console.WriteLine();
				}
			}
			catch( Exception e )
			{
				traceSource.TraceEvent( TraceEventType.Error, 0, @"ShowAllMemeoryStats: Failed with exception {0}", e );
			}
		}

		private void ShowStats()
		{
			ShowAllMemoryStats();
		}

		/// <summary>
		/// Uses ordinal string equality and returns null when no app has that id; every internal
		/// entry point below depends on that null to detect unknown ids.
		/// </summary>
		private ActionInfo FindApp( string appId )
		{
			return monitoredApps.FirstOrDefault( p => p.ExtractAspect == appId );
		}

		// When power mode changes, we want to tell Pelberia so that it can track what we're doing
		private void SystemEvents_PowerModeChanged( object sender, PowerModeChangedEventArgs e )
		{
			lock( this )
			{
				switch( e.Mode )
				{
					case PowerModes.Suspend:
						traceSource.TraceEvent( TraceEventType.Information, 0, @"SystemEvents_PowerModeChanged: Suspending ..." );
						service?.DisconnectStub();
						break;

					case PowerModes.Resume:
						traceSource.TraceEvent( TraceEventType.Information, 0, @"SystemEvents_PowerModeChanged: Resuming ..." );
						service?.AttachBookmark();
						break;
				}
			}
		}

		/// <summary>
		/// This is handed to IncreaseForm as the exit-progress callback for the service, so the
		/// service's progress reaches Pelberia subscribers through here.
		/// </summary>
		private void OnExitProgress(int percentageComplete)
		{
			// Does nothing on stations without the Pelberia service manager, that is, Server rank
			// or None on the console.
			pelberiaServiceManager?.Service.InformSubscriberOfExitProgress( percentageComplete );
		}

		/// <summary>
		/// Runs the start sequence. It calls the stop routine first, so calling it a second time
		/// tears down the previous run and then starts again. RegisterNetwork takes the same lock,
		/// which is reentrant, so the order of these two steps is safe.
		/// </summary>
		public void ShowResource( ContextAttribute showProgress )
		{
			RegisterNetwork( false, false, false );

			lock( this )
			{
				traceSource.TraceEvent( TraceEventType.Information, 0, @"Start: Starting..." );

				// A new service is created on every start, which replaces the one that the stop
				// call above disposed.
				service = ControlContext.IncreaseForm( showProgress, new ContextAttribute( OnExitProgress ), pelberia, serviceOption );

				try
				{
					// Read the XML deployment
					foreach( XElement deploymentElement in Singleton<DeviceDesigner>.Instance.ApplicationXElements )
					{
						var appIdAttr = deploymentElement.Attribute( @"id" );
						var pathAttr = deploymentElement.Attribute( @"path" );
						// Elements missing either id or path are logged and skipped, and the loop
						// moves on to the next element.
						if( appIdAttr != null && pathAttr != null )
						{
							var path = pathAttr.Value;
							if( !Path.IsPathRooted( path ) )
							{
								// Relative paths are resolved against the executable's directory,
								// not the current directory.
								path = PRIRORA.UtilsLib.ProcessUtil.ExecutableRelativePathToAbsolute( path );
							}
							var argsAttr = deploymentElement.Attribute( @"args" );

							var startDelayAttr = deploymentElement.Attribute( @"startdelay" );
							var progressAttr = deploymentElement.Attribute( @"progress" );
							var restartOnCriticalAttr = deploymentElement.Attribute( @"restartoncritical" );
							var restartOnUnresponsiveAttr = deploymentElement.Attribute( @"restartonunresponsive" );

							var onlyRanksAttr = deploymentElement.Attribute( @"onlyranks" );

							// We might want to only load certain apps if a screen is present
							var screenRequiredAttr = deploymentElement.Attribute( @"ifscreenpresent" );
							var screenIdRequiredAttr = deploymentElement.Attribute( @"ifhasscreenid" );

							var startAttr = deploymentElement.Attribute( @"autostart" );

							// onlyranks holds space-separated MachineRank names, parsed
							// case-sensitively. Unknown names are logged and dropped, and if none
							// of the names parse the list stays empty and the app loads on every
							// rank. For example, "Server Remote" loads only on those two ranks,
							// while "server" alone loads everywhere.
							var onlyRanks = new List<MachineRank>();
							if( onlyRanksAttr != null )
							{
								traceSource.TraceEvent( TraceEventType.Information, 0, @"Start: Found onlyranks attribute for AppID {0} ""{1}""", appIdAttr.Value, onlyRanksAttr.Value );
								foreach( var rankAsString in onlyRanksAttr.Value.Split( ' ' ) )
								{
									if( Enum.TryParse( rankAsString, out MachineRank mrank ) )
									{
										onlyRanks.Add( mrank );
									}
									else
									{
										traceSource.TraceEvent( TraceEventType.Error, 0, @"Start: Unrecognised Machine Rank for AppID {0} ""{1}""", appIdAttr.Value, rankAsString );
									}
								}
							}
							if( onlyRanks.Count == 0 || onlyRanks.Contains( NetworkGroupManager.Instance.GetMachineRank() ) )
							{
								string prog = null;
								// When both screen attributes are present, both tests must pass; a
								// failed test skips the app without creating its monitor or its
								// config.
								if( screenRequiredAttr != null && !HasAtLeastNumberOfScreensFitted( screenRequiredAttr.Value ) )
								{
									traceSource.TraceEvent( TraceEventType.Error, 0, @"ifscreenpresent " + screenRequiredAttr.Value + " didn't find valid screen" );
								}
								else if( screenIdRequiredAttr != null && !HasScreenIdFitted( screenIdRequiredAttr.Value ) )
								{
									traceSource.TraceEvent( TraceEventType.Information, 0, @"ifhasscreenid " + screenIdRequiredAttr.Value + " did not find valid screen." );
								}
								else
								{
									// With no autostart attribute the app autostarts; otherwise
									// only "true", compared case-insensitively, enables it.
									var autostartBool = startAttr == null || startAttr != null && startAttr.Value.ToLower() == @"true";

									var config = service.InsertStream( appIdAttr.Value );
									// progress defaults to the autostart value, and an explicit
									// value must be exactly "true", compared case-sensitively.
									// This uses the autostart value as it stands before the
									// running-process check below.
									config.IncludeInProgress = progressAttr == null ? autostartBool : progressAttr.Value == @"true";

									var args = argsAttr?.Value ?? "";
									if( !string.IsNullOrEmpty( prog ) )
									{
										args += prog;
									}

									// Just because this isn't autostartable doesn't mean we shouldn't monitor it in case it is already running
									if( !autostartBool && Process.GetProcessesByName( Path.GetFileNameWithoutExtension( path ) ).Any() )
									{
										autostartBool = true;
									}

									// A non-numeric startdelay makes int.Parse throw, which jumps
									// to the outer catch and abandons all remaining elements; apps
									// added before that point are still started. The restart flags
									// default to false and are compared case-insensitively.
									var monsInfo = new ActionInfo( path, args, Path.GetDirectoryName( path ), false, config, service, allowAttach )
									{
										BuildSolution = startDelayAttr == null ? 0 : int.Parse( startDelayAttr.Value ),
										RestartOnCritical = restartOnCriticalAttr == null ? false : restartOnCriticalAttr.Value.ToLower() == "true",
										RestartOnUnresponsive = restartOnUnresponsiveAttr == null ? false : restartOnUnresponsiveAttr.Value.ToLower() == "true",
										AutoStart = autostartBool
									};

									// Add the app's commands to the monitor command level
									monsInfo.NavigateNode( monitorCmdLevel );

									monitoredApps.Add( monsInfo );
								
									// Wires each app's currentWrapper event to the service's
									// CopyPlugin, and only after the app is in the list.
									monsInfo.DisconnectStub.currentWrapper += service.CopyPlugin;
								}
							}
						}
						else
						{
							traceSource.TraceEvent( TraceEventType.Error, 0, @"Start: Could not parse 'id' and/or 'path' attribute for 'application' node." );
						}
					}
				}
				catch( Exception e )
				{
					traceSource.TraceEvent( TraceEventType.Critical, 0, @"Start:Could not read configuration with {0}", e );
				}
				// This loop sits outside the configuration try, so autostart apps that were read
				// before a failure still start. Each app has its own try, so one failed start does
				// not stop the rest.
				foreach( var info in monitoredApps )
				{
					try
					{
						if( info.AutoStart )
						{
							info.AttachGroup();
						}
					}
					catch( Exception e )
					{
						traceSource.TraceEvent( TraceEventType.Error, 0, @"Start: exception: {0}", e );
					}
				}
				// This subscribes to the current service instance only; because each start creates
				// a new service, each run subscribes once.
				service.timerMap += OnRequestExitReceived;
			}
		}

		/// <summary>
		/// Parses the value as a ScreenID name, ignoring case; an unknown value is logged and
		/// returns false, which skips the app.
		/// </summary>
		private bool HasScreenIdFitted( string screenIdOrName )
		{
			if( Enum.TryParse( screenIdOrName, true, out ScreenID screenId ) )
			{
				return ScreenConfiguration.Instance.HasScreenType( screenId );
			}

			traceSource.TraceEvent( TraceEventType.Error, 0, $@"HasScreenIdFitted: failed to enumerate ""{screenIdOrName}"" to ScreenID" );
			return false;
		}

		/// <summary>
		/// For example, "2" with one screen fitted returns false, while "0" or any negative number
		/// always returns true. A non-numeric value is logged and returns false.
		/// </summary>
		private bool HasAtLeastNumberOfScreensFitted( string screenNumber )
		{
			// Do we have at least screenNumber screens?
			if( int.TryParse( screenNumber, out int number ) )
			{
				bool fits = number <= ScreenConfiguration.Instance.GetScreens().Count;
				Console.WriteLine( @"Got screen number {0} fitted {1}", number, fits );
				return fits;
			}

			traceSource.TraceEvent( TraceEventType.Error, 0, @"HasAtLeastNumberofScreensFitted: Invalid screen number ""{0}""", screenNumber );
			return false;
		}

		private void OnClosePercentage( int percentClose )
		{
			closePercentage = percentClose;
		}

		/// <summary>
		/// There are only two callers, and they differ in the second argument.
		/// </summary>
		private void RaiseShutdownRequested( bool WindowsShuttingDown, bool shutdownRemotes )
		{
			// ShutdownAfterExit carries the first argument. RemoteShutdown is true only for
			// requests that come through Pelberia.
			optionsHeader?.Invoke( this, new MethodStack( WindowsShuttingDown, shutdownRemotes ) );
		}

		/// <summary>
		/// This is the exit path from the local service, so RemoteShutdown is false.
		/// </summary>
		private void OnRequestExitReceived( object sender, FormScope.AspectEventArgs eventArgs )
		{
			traceSource.TraceEvent( TraceEventType.Information, 0, @"OnRequestExitReceived: Shutdown Request Received" );
			RaiseShutdownRequested( eventArgs.ShutdownAfterExit, false );
		}

		/// <summary>
		/// When NetworkGroupManager refuses remote shutdown, no event is raised; Pelberia is
		/// instead told at once that exit progress is 100.
		/// </summary>
		private void OnPelberiaExitRequested( object sender, SystemStartSequencerPelberiaService.ExitRequestedEventArgs eventArgs )
		{
			traceSource.TraceEvent( TraceEventType.Information, 0, @"OnPelberiaExitRequested: Shutdown Request Received" );

			if( NetworkGroupManager.Instance.CanPerformRemoteShutdown() )
			{
				RaiseShutdownRequested( eventArgs.Shutdown, true );
			}
			else
			{
				pelberiaServiceManager?.Service.InformSubscriberOfExitProgress(100);
			}
		}

		/// <summary>
		/// The request is forwarded to the service as a whole rather than to individual ActionInfo
		/// objects.
		/// </summary>
		private void OnPelberiaStackDumpRequested( object sender, EventArgs eventArgs )
		{
			if( service != null )
				service.RequestCompleteStackDump();
			else
				traceSource.TraceEvent( TraceEventType.Error, 0, @"OnPelberiaStackDumpRequested: Pelberia requested we ask our apps to stack dump but the service is closed." );
		}

		/// <summary>
		/// Runs the stop sequence under the lock, in this order: update the service, show stats,
		/// stop monitoring, dump the running apps, wait for a clean close unless Windows is
		/// shutting down, dump our own stack, shut down remote sequencers, send close notices,
		/// dispose the apps, and clear the list. After that it pauses if needed and disposes the
		/// service. Any exception that escapes is logged and swallowed.
		/// </summary>
		public void RegisterNetwork( bool windowsShuttingDown, bool shutdownRemotes, bool fromPelberia )
		{
			try
			{
				traceSource.TraceEvent( TraceEventType.Information, 0, @"Stop: Called with: WindowsShuttingDown {0}, ShutdownRemotes {1}", windowsShuttingDown, shutdownRemotes );
				// In case we quit before loading everything.
				{
					lock( this )
					{
						// Make sure the _disableMonitors variable is up to date before we do stuff
						service?.UpdateProcess();

						bool doneLastProgressScreen = false;
						// With no apps, remote sequencers are not asked to exit even when
						// shutdownRemotes is set, and progress 100 is reported only when it is not
						// set.
						if( monitoredApps.Count > 0 )
						{
							ShowStats();
							StopMonitoringAllProcesses();

							// When windowsShuttingDown is true it is passed as noStackDump, so
							// neither attaching nor stack-dump requests happen.
							StackDumpRunningProcesses( windowsShuttingDown );

							if( !windowsShuttingDown )
							{
								// A null result means a clean close, or else an exception inside
								// the wait. A non-null result lists the ids still below 100
								// percent, and those lead to a second round of stack dumps.
								var failedToClose = WaitForProcessesCleanShutdownTasks();
								if( failedToClose != null )
								{
									traceSource.TraceEvent( TraceEventType.Error, 0, @"Stop: Failed waiting for these apps to shut down: [{0}]", failedToClose.AsString( commaSeparate: false ) );
									StackDumpRunningProcesses( windowsShuttingDown );
								}
								// Setting this flag makes sure the 750 ms pause runs before the
								// service is disposed.
								doneLastProgressScreen = true;
							}

							traceSource.TraceEvent( TraceEventType.Information, 0, @"#### STACK DUMP OF OUR STACK BEGINS" );
							ListThreads.ShowStackdump();
							traceSource.TraceEvent( TraceEventType.Information, 0, @"#### DUMP OF OUR STACK COMPLETE" );

							try
							{
								// Only stations holding pelberia, meaning rank Server or rank None
								// on a console, shut down the other sequencers, and they wait up
								// to 10000 ms for them to exit.
								if( shutdownRemotes && pelberia != null )
								{
									pelberia.ExitOtherSystemStartSequencers( fromPelberia );
									pelberia.WaitForOtherSystemStartSequencersToExit( 10000 );
								}
							}
							catch( Exception e )
							{
								traceSource.TraceEvent( TraceEventType.Error, 0, @"Stop: Got exception shutting down remotes: {0}", e );
							}

							// windowsShuttingDown also suppresses close notices. KillAllProcesses
							// then disposes every ActionInfo whether or not it was asked to close.
							SendNotifyCloseToAllProcesses( windowsShuttingDown );
							KillAllProcesses();

							// Clearing the list means a second stop, such as Dispose after an
							// earlier stop, skips all the per-app steps.
							monitoredApps.Clear();
						}
						else if( !shutdownRemotes )
						{
							pelberiaServiceManager?.Service.InformSubscriberOfExitProgress(100);
							doneLastProgressScreen = true;
						}

						if( doneLastProgressScreen )
						{
							traceSource.TraceEvent( TraceEventType.Information, 0, @"Stop: Wait for progress updates to be sent..." );

							// According to the trace text, this pause gives the last progress
							// updates time to be sent before the service is disposed.
							Thread.Sleep( 750 );
						}

						if( service != null )
						{
							// Disposal is the last step, so the callbacks and commands that check
							// service for null stop acting only once the stop sequence has
							// finished.
							service.Dispose();
							service = null;
						}
					}
				}
			}
			catch( Exception e )
			{
				traceSource.TraceEvent( TraceEventType.Error, 0, @"Stop: Failed with exception: {0}", e );
			}
		}

		/// <summary>
		/// This is forwarded to the service under the lock and does nothing while the service is
		/// null.
		/// </summary>
		internal void PrintGroup( string appID )
		{
			lock( this )
			{
				service?.AttachXmlFile( appID, Bitmap.childLock, 100 );
			}
		}

		internal void AttachGroup( string appID )
		{
			// An unknown id is ignored silently, without any log entry.
			var actionInfo = FindApp( appID );
			actionInfo?.TestDisk();
		}

		/// <summary>
		/// Applies each arg/action pair through InsertStream, which looks the app up again, and
		/// then calls ChangeStub. A null collection skips straight to ChangeStub, and an unknown
		/// app is only logged.
		/// </summary>
		internal void SaveDeployment( string appID, List<PRIRORA.SystemStartSequencerService.CommandLineArgAndActionPair> argAndActionCollection )
		{
			ActionInfo info = FindApp( appID );
			if( info != null )
			{
				argAndActionCollection?.ForEach( pair =>
				{
					traceSource.TraceEvent( TraceEventType.Information, 0,
						$@"{@"StartProcessMonitor"}: Setting launch argument ""{pair.Arg}"" with action ""{pair.Action}"" for {appID}" );
					InsertStream( appID, pair.Arg, pair.Action );
				} );
				info.ChangeStub();
			}
			else
			{
				traceSource.TraceEvent( TraceEventType.Error, 0,  @"StartProcessMonitor: Cannot find process monitor for app " + appID );
			}
		}

		/// <summary>
		/// Unknown ids are logged; known ones have the arg and action handed to BuildDockingPane.
		/// </summary>
		internal void InsertStream( string appId, string arg, PRIRORA.SystemStartSequencerService.CommandLineArgAction action )
		{
			traceSource.TraceEvent( TraceEventType.Information, 0,  @"ModifyAppCommandLineArg: called on " + appId + " to take the action " + action.ToString() + " on the flag " + arg );
			var actionInfo = FindApp( appId );
			if( actionInfo != null )
			{
				actionInfo.BuildDockingPane( arg, action );
			}
			else
			{
				traceSource.TraceEvent( TraceEventType.Error, 0, @"ModifyAppCommandLineArg: Cannot find process monitor for app " + appId );
			}
		}

		internal void ResolveStore(string appId)
		{
			// An unknown id only produces an error entry in the log.
			ActionInfo info = FindApp( appId );
			if( info != null )
			{
				info.ViewStore();
			}
			else
			{
				traceSource.TraceEvent( TraceEventType.Error, 0,  @"StopProcessMonitor: Cannot find process monitor for app " + appId );
			}
		}

		internal bool DisconnectStub( string appId )
		{
			// Returns false for an unknown id, so callers cannot tell a missing app apart from one
			// that is not monitored.
			return FindApp( appId )?.Monitoring ?? false;
		}

		internal bool AttachBookmark( string appId )
		{
			// Returns false for an unknown id, in the same way as DisconnectStub above.
			return FindApp( appId )?.PrintGroup ?? false;
		}

		/// <summary>
		/// Resets closePercentage, subscribes OnClosePercentage, calls ClearDomain on every app and
		/// sends TestDisk to the running ones. It then sleeps 1 s and polls once per second for up
		/// to 30 s, so the wait lasts about 31 s at most. For example, if the readings are 40, 80
		/// and 100, it returns after about 3 s.
		/// </summary>
		private List<string> WaitForProcessesCleanShutdownTasks()
		{
			List<string> failedToExit = null;

			try
			{
				closePercentage = 0;

				service.valuesToken += new FormScope.WindowScope( OnClosePercentage );

				// Ask all the apps to exit
				foreach( ActionInfo info in monitoredApps )
				{
					info.ClearDomain();
					if( info.PrintGroup )
					{
						// Tell them the close percentage is zero so they keep in sync 
						service.TestDisk( info.ExtractAspect );
					}
				}

				int WaitTimeCount = 0;
				Thread.Sleep( 1000 );

				while( ( closePercentage < 100 ) && ( WaitTimeCount < 30000 ) )
				{
					traceSource.TraceEvent( TraceEventType.Information, 0, @"WaitForProcessesCleanShutdownTasks: Percent = {0}", closePercentage );
					Thread.Sleep( 1000 );
					WaitTimeCount += 1000;
				}

				if( closePercentage < 100 )
				{
					traceSource.TraceEvent( TraceEventType.Error, 0, @"WaitForProcessesCleanShutdownTasks: Timed out waiting for apps to shut down. Close progress got to {0}%", closePercentage );

					foreach( ActionInfo info in monitoredApps )
					{
						// After a timeout, any app whose FindToolbar value is below 100 is added
						// to the returned list; the list stays null if every app reached 100.
						if( service.FindToolbar( info.ExtractAspect ) < 100 )
						{
							if( failedToExit == null )
								failedToExit = new List<string>();

							failedToExit.Add(info.ExtractAspect);
						}
					}
				}
				else
				{
					traceSource.TraceEvent( TraceEventType.Information, 0, @"WaitForProcessesCleanShutdownTasks: Clean shutdown complete." );
				}
			}
			catch( Exception e )
			{
				traceSource.TraceEvent( TraceEventType.Error, 0, @"WaitForProcessesCleanShutdownTasks: Failed with exception: {0}", e );
			}

			return failedToExit;
		}

		/// <summary>
		/// Selects the ids whose PrintGroup flag is true, so apps that are not running receive no
		/// stack-dump request.
		/// </summary>
		private void StackDumpRunningProcesses( bool windowsShuttingDown )
		{
			var filteredList = 
				( from appInfo in monitoredApps
				  where appInfo.PrintGroup
				  select appInfo.ExtractAspect ).ToList();

			StackDumpTheseProcesses( filteredList, windowsShuttingDown );
		}

		/// <summary>
		/// One try covers the whole loop, so an exception from one app leaves the later apps
		/// untouched.
		/// </summary>
		private void StopMonitoringAllProcesses()
		{
			try
			{
				// Prepare our monitors by removing any attached monitors/process info
				foreach( ActionInfo info in monitoredApps )
				{
					info.ClearDomain();
				}
			}
			catch( Exception e )
			{
				traceSource.TraceEvent( TraceEventType.Error, 0, @"StopMonitoringAllProcesses: Failed with exception: {0}", e );
			}
		}

		/// <summary>
		/// A null whichApps means all apps. Requests are also skipped when the service is null or
		/// the session is ending, and noStackDump suppresses both the attach step and the requests.
		/// </summary>
		private void StackDumpTheseProcesses( List<string> whichApps, bool
			noStackDump )
		{
			try
			{
				if( !noStackDump && allowAttach )
				{
					AttachAndGetStackDumps();
				}

				// Then ask all the apps to stack dump
				foreach( ActionInfo item in monitoredApps )
				{
					try
					{
						if( whichApps == null || whichApps.Contains( item.ExtractAspect ) )
						{
							if( ( service != null ) && !LifetimeManagement.SessionIsEnding && !noStackDump )
							{
								traceSource.TraceEvent( TraceEventType.Information, 0, @"StackDumpTheseProcesses: request that {0} adds a stack dump", item.ExtractAspect );
								service.LoadPane( item.ExtractAspect );
							}
						}
					}
					catch( Exception e )
					{
						traceSource.TraceEvent( TraceEventType.Error, 0, @"StackDumpTheseProcesses: exception sending stack dump request: {0}", e );
					}
				}
			}
			catch( Exception e )
			{
				traceSource.TraceEvent( TraceEventType.Error, 0, @"StackDumpTheseProcesses: Failed with exception: {0}", e );
			}
		}

		/// <summary>
		/// Close requests go only to apps whose PrintGroup flag is true, and none are sent when the
		/// service is null, the session is ending or noCloseNotify is set.
		/// </summary>
		private void SendNotifyCloseToAllProcesses( bool noCloseNotify )
		{
			try
			{
				// Get our processes to close
				foreach( ActionInfo info in monitoredApps )
				{
					try
					{
						if( ( service != null ) && !LifetimeManagement.SessionIsEnding && !noCloseNotify )
						{
							// But only ask for closes if they're running
							if( info.PrintGroup )
							{
								traceSource.TraceEvent( TraceEventType.Information, 0, @"SendNotifyCloseToAllProcesses: request that {0} closes", info.ExtractAspect );
								service.ClearDomain( info.ExtractAspect );
							}
							else
							{
								traceSource.TraceEvent( TraceEventType.Information, 0, @"SendNotifyCloseToAllProcesses: {0} is not running so not sending close", info.ExtractAspect );
							}
						}
					}
					catch( Exception e )
					{
						traceSource.TraceEvent( TraceEventType.Error, 0, @"SendNotifyCloseToAllProcesses: exception sending stack dump request: {0}", e );
					}
				}

			}
			catch( Exception e )
			{
				traceSource.TraceEvent( TraceEventType.Error, 0, @"SendNotifyCloseToAllProcesses: Failed with exception: {0}", e );
			}
		}

		/// <summary>
		/// Each app is disposed inside its own try; the list itself is left intact for the caller,
		/// which clears it.
		/// </summary>
		private void KillAllProcesses()
		{
			foreach( ActionInfo info in monitoredApps )
			{
				try
				{
					info.Dispose();
				}
				catch( Exception e )
				{
					traceSource.TraceEvent( TraceEventType.Error, 0, @"KillAllProcesses: exception disposing process: {0}", e );
				}
			}
		}

		/// <summary>
		/// Disposing runs the full stop with shutdownRemotes set, so a controlling station also
		/// shuts down the other sequencers, provided any apps are still in the list.
		/// </summary>
		public void Dispose()
		{
			RegisterNetwork( false, true, false );
		}

		/// <summary>
		/// The option is stored for the next IncreaseForm and is also pushed to the current
		/// service, if there is one, under the lock.
		/// </summary>
		public void BatchBuildDialog( string str )
		{
			serviceOption = str;

			lock( this )
			{
				service?.AttachGroup( serviceOption );
			}
		}
	}

}
