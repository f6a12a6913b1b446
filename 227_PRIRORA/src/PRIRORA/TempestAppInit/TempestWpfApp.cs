/*
 * Hosts a Tempest app inside a WPF Application and arranges startup so that dispatcher work and
 * background work overlap. AppStartup stores the Application and its arguments, then PerformInit
 * runs the sections ordered by ConfigureInitOrder. AddWpfInitSections places four sections in this
 * order: a toolkit section, an empty dispatcher-begin hook, a section flagged to run on a separate
 * thread, and a dispatcher main section. The separate thread pauses partway until the dispatcher
 * main section raises a shared signal, then shows the main window on the dispatcher. Shutdown and
 * window work are marshalled back to the Application's dispatcher.
 */
namespace PRIRORA.TempestAppInit
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Diagnostics.CodeAnalysis;
	using System.Windows;
	using System.Windows.Input;
	using PRIRORA.MultiTouchDrivers;
	using PRIRORA.NetworkTypes;
	using PRIRORA.StatusBarLib;
	using Diagnostics.DispatcherWork;
	using Diagnostics.DispatcherWork.Commands;
	using PRIRORA.TempestUtils;
	using PRIRORA.GUIUtils.DispatcherUtils;
	using PRIRORA.RalneRen.Platform;
	using PRIRORA.TalbeVik;
	using UtilsLib;


	[SuppressMessage( "StyleCop.CSharp.DocumentationRules", "SA1652:EnableXmlDocumentationOutput", Justification = "Doc not required; should be added in next revision" )]
	public abstract class TempestWpfApp : TempestApp
	{
		/// <summary>
		/// HRESULT compared in Dispatcher_UnhandledException. A match makes the handler return
		/// early without touching e.Handled.
		/// </summary>
		private const int UceErrRenderThreadFailure = unchecked( (int)0x88980406 );

		/// <summary>
		/// Filled from the StartupEventArgs in AppStartup and read lazily by GetStartupArgs.
		/// </summary>
		private string[] _startupArgs;

		private Application _app;

		// Any special extra parameter setting etc for this derived application specific class
		protected abstract void ConfigureNetworkGroupSettings( InitParameters parameters );

		protected TempestWpfApp()
		{
		}

		//
		//	Startup methods
		//
		protected Application App
		{
			get { return _app; }
			private set { _app = value; }
		}

		public void AppStartup( Application app, object sender, StartupEventArgs args )
		{
			try
			{
				// App must be set before PerformInit, because later init elements and shutdown
				// reach the dispatcher and the main window through it.
				_startupArgs = args.Args;
				App = app;

				PerformInit();
			}
			catch ( Exception ex )
			{
				// As in the console host, the trace is used only when the severity init parameter
				// is present and true. Otherwise the failure goes to standard output, and it is
				// rethrown either way.
				if ( InitParameters.TryGetParameter<bool>( "InitTelnetAndSeverity.SeverityInitialised", out var severityInitialised )
				     && severityInitialised )
				{
					PriroraApp.s_trace.TraceEvent( TraceEventType.Critical, 0, "TempestWpfApp.AppStartup failed with {0}", ex );
				}
				else
				{
					Console.WriteLine( "TempestWpfApp.AppStartup failed with {0}", ex );
				}

				throw;
			}
		}


		//
		//	Init Workers: applying project specific changes
		//
		//	Inherited from TempestAppInit: ConfigureInitOrder
		//	Note that this is an extra layer of configuration for only this kind of Tempest app
		protected override void ConfigureInitOrder()
		{
			base.ConfigureInitOrder();

			AddWpfInitSections();
		}

		//	Inherited from TempestAppInit: ConfigureInitParameters
		//
		protected override void ConfigureInitParameters()
		{
			base.ConfigureInitParameters();

			// Names the main thread "Dispatcher", unlike the console host's "Main", because WPF's
			// Startup event runs on the Application's dispatcher thread.
			InitParameters.AddParameter( "AddMainThreadToThreadManager.ThreadName", "Dispatcher" );
		}

		//	Useful tool box to allow protected access to TempestWpfApp specific Inits
		protected InitSection GetWpfAppBeginInitSection()
		{
			return TopLevelInitSection.GetInitSection( "TempestWpfApp.Begin" );
		}

		protected InitSection GetWpfAppNonDispatcherInitSection()
		{
			return TopLevelInitSection.GetInitSection( "TempestWpfApp.NonDispatcherInit" );
		}

		protected InitSection GetWpfAppNonDispatcherBeginInitSection()
		{
			return TopLevelInitSection.GetInitSection( "TempestWpfApp.NonDispatcherInit.Begin" );
		}

		protected InitSection GetWpfAppNonDispatcherMiddleInitSection()
		{
			return TopLevelInitSection.GetInitSection( "TempestWpfApp.NonDispatcherInit.Middle" );
		}

		protected InitSection GetWpfAppNonDispatcherEndInitSection()
		{
			return TopLevelInitSection.GetInitSection( "TempestWpfApp.NonDispatcherInit.End" );
		}

		protected InitSection GetWpfAppDispatcherBeginInitSection()
		{
			return TopLevelInitSection.GetInitSection( "TempestWpfApp.DispatcherInit.Begin" );
		}

		protected InitSection GetWpfAppDispatcherMainInitSection()
		{
			return TopLevelInitSection.GetInitSection( "TempestWpfApp.DispatcherInit.Main" );
		}

		private void AddWpfInitSections()
		{
			// toolkit
			var kits = new InitSection( "TempestWpfApp.Begin" );

			kits.AddLast( CreateInitElement( "CreateLocalDispatchers", CreateLocalDispatchers ) );
			kits.AddLast( CreateInitElement( "StartDispatcherProfiling", StartDispatcherProfiling ) );
			// Puts the abstract ConfigureNetworkGroupSettings into the init chain, so each
			// concrete app adjusts its parameters at this point, after the local dispatchers are
			// created.
			kits.AddLast( CreateInitElement( "ConfigureNetworkGroupSettings", ConfigureNetworkGroupSettings ) );

			// pretty shit having to put this line right after creationg of other dispatchers yeah?
			kits.AddLast( CreateInitElement( "InitialiseAssigner", InitialiseAssigner ) );
			TopLevelInitSection.AddAfter( GetTempestAppBeginInitSection(), kits );

			// Left empty as a hook placed straight after the toolkit section. Derived classes fill
			// it through GetWpfAppDispatcherBeginInitSection.
			var boxInit = new InitSection( "TempestWpfApp.DispatcherInit.Begin" );
			TopLevelInitSection.AddAfter( kits, boxInit );

			// Everything under this section, including its Begin, Middle and End subsections, is
			// flagged to run on a separate thread. That keeps the command interpreter, RalneRen
			// init and the network waits off the dispatcher.
			var groupsMiscInit = new InitSection( "TempestWpfApp.NonDispatcherInit", onSeparateThread: true );

			var groupBeginInit = new InitSection( "TempestWpfApp.NonDispatcherInit.Begin" );
			groupBeginInit.AddLast( CreateInitElement( "StartCmdInterp", StartCmdInterp ) );
			groupBeginInit.AddLast( CreateInitElement( "AddCommonCommands", AddCommonCommands ) );
			groupBeginInit.AddLast( CreateInitElement( "InitRalneRen", InitialiseRalneRen ) );
			groupsMiscInit.AddLast( groupBeginInit );

			// major synchronisation request
			PriroraApp.CreateInitEventSignalAndWaitPair( "TempestWpfApp.DispatcherInitComplete", out var dispatcherInitComplete, out var waitForDispatcherInitComplete );
			InitParameters.TryGetParameter( "AddWpfInitSections.HasTelnetAccessControl", out bool hasTelnetAccessControl );
			var groupsMiscInit2 = new InitSection( "TempestWpfApp.NonDispatcherInit.Middle" );
			if ( hasTelnetAccessControl )
			{
				groupsMiscInit2.AddLast( CreateInitElement( "InitTelnetAccessControl", InitTelnetAccessControl ) );
			}
			groupsMiscInit2.AddLast( CreateInitElement( "InitGroupDebugging", InitGroupDebugging ) );

			// launch sequence control so tell anyone who cares
			groupsMiscInit2.AddLast( CreateInitElement( "EndInitialisation", EndInitialisation ) );
			groupsMiscInit2.AddLast( CreateInitElement( "SaveIniFiles", SaveIniFiles ) );
			// Progress is reported as 60 here, not the console host's 80, before the thread parks
			// on the dispatcher signal.
			groupsMiscInit2.AddLast( CreateInitProgressReporter( 60 ) );
			groupsMiscInit2.AddLast( waitForDispatcherInitComplete );
			groupsMiscInit.AddLast( groupsMiscInit2 );

			InitParameters.TryGetParameter( "AddWpfInitSections.IsAssignerServer", out bool isAssignerServer );
			InitParameters.TryGetParameter( "AddWpfInitSections.HasProjectClient", out bool hasProjectClient1 );

			var groupsMiscInit3 = new InitSection( "TempestWpfApp.NonDispatcherInit.End" );
			// As in the console host, an app with a project client skips ForceGc2 and instead
			// waits for its restore further down.
			if ( !hasProjectClient1 )
			{
				groupsMiscInit3.AddLast( CreateInitElement( "ForceGc2", ForceGc2 ) );
			}
			groupsMiscInit3.AddLast( CreateInitElement( "StartThreadTest", StartThreadTest ) );
			groupsMiscInit3.AddLast( CreateInitElement( "StartGarbageTest", StartGarbageTest ) );

			if ( isAssignerServer )
			{
				groupsMiscInit3.AddLast( CreateInitElement( "OpenAssignerService", OpenAssignerService ) );
			}
			groupsMiscInit3.AddLast( CreateInitElement( "MakeDiscoverable", MakeDiscoverable ) );
			groupsMiscInit3.AddLast( CreateInitElement( "WaitForAssignerClientsToConnect", WaitForAssignerClientsToConnect ) );

			if ( hasProjectClient1 )
			{
				groupsMiscInit3.AddLast( CreateInitElement( "WaitForProjectClientRestore", WaitForProjectClientRestore ) );
			}

			// The window is shown after the assigner and project client waits, so it appears only
			// once those have returned.
			groupsMiscInit3.AddLast( CreateInitElement( "ShowAppWindow", ShowAppWindowOnDispatcher ) );

			// Mouse-to-touch is registered after ShowAppWindow, so MainWindow has already been
			// shown when its events are hooked.
			if ( UtilsLib.ProcessUtil.ConvertMouseEventsToTouch )
			{
				groupsMiscInit3.AddLast( CreateInitElement( "Turn on mouse to touch debugging", TurnOnMouseToTouch ) );
			}

			groupsMiscInit3.AddLast( CreateInitElement( "CompleteTrace", CompleteTrace ) );
			groupsMiscInit3.AddLast( CreateInitProgressReporter( 100 ) );
			groupsMiscInit3.AddLast( CreateInitElement( "LoadSpecialBatchFiles", LoadSpecialBatchFiles ) );
			groupsMiscInit.AddLast( groupsMiscInit3 );
			// The separate-thread section goes after the empty dispatcher-begin hook, and the
			// dispatcher main section is placed after it in the top-level order.
			TopLevelInitSection.AddAfter( boxInit, groupsMiscInit );

			var synchronous = new InitSection( "TempestWpfApp.DispatcherInit.Main" );
			synchronous.AddFinal( dispatcherInitComplete );
			TopLevelInitSection.AddAfter( groupsMiscInit, synchronous );
		}

		protected virtual void ShowAppWindow( InitParameters parameters )
		{
			// A missing MainWindow or a failure in Show is traced as an error, not thrown, so init
			// carries on.
			if ( App.MainWindow != null )
			{
				try
				{
					App.MainWindow.Show();
				}
				catch ( Exception ex )
				{
					PriroraApp.s_trace.TraceEvent( TraceEventType.Error, 0, "TempestWpfApp: Failed to show app Window: {0}", ex );
				}
			}
			else
			{
				PriroraApp.s_trace.TraceEvent( TraceEventType.Error, 0, "TempestWpfApp.ShowAppWindow: no valid Window to show" );
			}
		}

		//
		//	DispatcherUtils functions
		//

		private void CreateLocalDispatchers( InitParameters parameters )
		{
			// Skipped only when the parameter exists and is true. If it is absent,
			// LocalDispatchers.Init runs.
			if ( parameters.TryGetParameter( "LocalDispatchers.DoNotInit", out bool doNotInit ) && doNotInit )
			{
				return;
			}
			LocalDispatchers.Init();
		}

		private void StartDispatcherProfiling( InitParameters parameters )
		{
			DispatcherProfilingCommands.Build( new DispatcherProfiler() );
		}

		private void InitialiseRalneRen( InitParameters parameters )
		{
			// A missing flags parameter is fatal here, because RalneRen cannot be
			// initialised without it.
			if ( !parameters.TryGetParameter( "InitRalneRen.RalneRenInitFlags", out RalneRenInitFlags ralneRenInitFlags ) )
			{
				throw new ArgumentException( "Could not get parameter: InitRalneRen.RalneRenInitFlags" );
			}
			RalneRenInit.Init( ralneRenInitFlags );
		}

		//	obtain command line arguments
		protected IEnumerable<string> GetStartupArgs()
		{
			// This is an iterator, so the array is read when the caller enumerates, not when the
			// method is called.
			foreach ( var arg in _startupArgs )
			{
				yield return arg;
			}
		}


		protected override void DoShutDownTasks( object sender, EventArgs e )
		{
			base.DoShutDownTasks( sender, e );
			// BeginInvoke queues App.Shutdown at Send, the highest dispatcher priority, and
			// returns at once. The caller therefore does not wait for the dispatcher to run it.
			App.Dispatcher.BeginInvoke( new Action( App.Shutdown ), System.Windows.Threading.DispatcherPriority.Send, null );
		}

		protected override void RegisterForUnhandledExceptions( InitParameters parameters )
		{
			base.RegisterForUnhandledExceptions( parameters );
			// Uses Application.Current rather than App, and adds this handler to that
			// application's dispatcher on top of whatever the base registers.
			Application.Current.Dispatcher.UnhandledException += Dispatcher_UnhandledException;
		}

		/// <summary>
		/// Each unhandled dispatcher exception is posted to the status bar and traced as critical.
		/// For the matching render-thread HRESULT the handler returns before setting e.Handled.
		/// Otherwise e.Handled is set to the opposite of UnhandledExceptionsTerminateProcess, so
		/// the exception is swallowed unless that flag asks for termination. If the reporting
		/// itself throws and the flag is set, that new exception is rethrown from the handler.
		/// </summary>
		private static void Dispatcher_UnhandledException( object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e )
		{
			try
			{
				StatusBar.SendMessage( new WarningMsgEventArgs( "An unexpected event occurred." ) );
				PriroraApp.s_trace.TraceEvent( TraceEventType.Critical, 0, "Unhandled Dispatcher exception: {0}", e.Exception );
				if ( e.Exception.HResult == UceErrRenderThreadFailure )
				{
					return;
				}
			}
			catch ( Exception ex )
			{
				PriroraApp.s_trace.TraceEvent( TraceEventType.Critical, 0, "Dispatcher_UnhandledException failed with: {0}", ex );
				if ( UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess )
				{
					throw;
				}
			}
			e.Handled = !UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess;
		}

		private void RegisterMouseToTouch()
		{
			// Marks MouseEnter on every MenuItem as handled through SuppressMouseEnter, then hooks
			// the main window's events into MouseTouchDevice. TurnOnMouseToTouch runs both steps
			// on the dispatcher.
			EventManager.RegisterClassHandler( typeof( System.Windows.Controls.MenuItem ),
			                                   UIElement.MouseEnterEvent,
			                                   new MouseEventHandler( SuppressMouseEnter ) );

			MouseTouchDevice.RegisterEvents( App.MainWindow );
		}

		/// <summary>
		/// Invoke blocks the separate init thread until ShowAppWindow has run on the dispatcher at
		/// Render priority, so the next init element sees the window already shown.
		/// </summary>
		private void ShowAppWindowOnDispatcher( InitParameters parameters )
		{
			// must do this on dispatcher
			App.Dispatcher.Invoke( new Action<InitParameters>( ShowAppWindow ), System.Windows.Threading.DispatcherPriority.Render, parameters );
		}

		private void TurnOnMouseToTouch( InitParameters parameters )
		{
			// Also synchronous, so registration is finished before CompleteTrace runs.
			App.Dispatcher.Invoke( new Action( RegisterMouseToTouch ), System.Windows.Threading.DispatcherPriority.Render );
		}

		internal static void SuppressMouseEnter( object sender, MouseEventArgs e )
		{
			e.Handled = true;
		}
	}
}
