/*
 * Starts a console-hosted Tempest app and keeps its main thread alive until shutdown. Main runs
 * PerformInit, which works through the init sections ordered by ConfigureInitOrder. This class
 * adds console Begin, Main and End sections to that order and names the main thread "Main". Main
 * then blocks on a static event that only DoShutDownTasks sets, so shutdown must go through
 * DoShutDownTasks for Main to return and end the trace.
 */
using System;
using System.Diagnostics;
using System.Threading;


namespace PRIRORA.TempestAppInit
{
    using PRIRORA.TalbeVik;
	using Diagnostics;


    public class TempestConsoleApp : TempestApp
	{
		//
		//	Startup methods
		//
		public void Main(string[] args)
		{
			try
			{
				PerformInit();

				// prevent return falling to CLR and exiting
				// other console threads stay alive
				s_shutdownComplete.WaitOne();

				// final exit
				PriroraApp.s_trace.End();
			}
			catch ( Exception ex )
			{
				// The trace is used only when the severity init parameter exists and is true.
				// Otherwise the exception is written to standard error.
				if ( InitParameters.TryGetParameter<bool>( "InitTelnetAndSeverity.SeverityInitialised", out bool severityInitialised )
				     && severityInitialised )
				{
					PriroraApp.s_trace.TraceEvent( TraceEventType.Critical, 0, "TempestConsoleApp.Main failed with {0}", ex );
				}
				else
				{
					Console.Error.WriteLine( "TempestConsoleApp.Main failed with {0}", ex );
				}
				
				// The exception is rethrown after it is reported, so the failure still ends Main
				// and reaches the runtime.
				throw;
			}
		}

		//
		//	Init Workers: applying project specific changes
		//
		private static readonly AutoResetEvent s_shutdownComplete = new AutoResetEvent( false );


		//	Inherited from TempestAppInit: ConfigureInitOrder
		//	Note that this is an extra layer of configuration for only this kind of Tempest app
		protected override void ConfigureInitOrder()
		{
			// The base order is built first, because AddConsoleInitSections positions its Begin
			// section relative to the TempestApp Begin section, which must already exist.
			base.ConfigureInitOrder();

			AddConsoleInitSections();
		}

		//	Inherited from TempestAppInit: ConfigureInitParameters
		//
		protected override void ConfigureInitParameters()
		{
			base.ConfigureInitParameters();

			InitParameters.AddParameter( "AddMainThreadToThreadManager.ThreadName", "Main" );
		}




		//	Useful tool box to allow protected access to TempestConsoleApp specific Inits
		protected InitSection GetConsoleAppBeginInitSection()
		{
			return TopLevelInitSection.GetInitSection( "TempestConsoleApp.Begin" );
		}

		/// <summary>
		/// The Main section is left empty here. Derived classes reach it through this method to put
		/// their own work between the console Begin and End sections.
		/// </summary>
		protected InitSection GetConsoleAppMainInitSection()
		{
			return TopLevelInitSection.GetInitSection( "TempestConsoleApp.Main" );
		}

		protected InitSection GetConsoleAppEndInitSection()
		{
			return TopLevelInitSection.GetInitSection( "TempestConsoleApp.End" );
		}

		/// <summary>
		/// Builds three sections. Begin goes straight after the TempestApp Begin section, Main goes
		/// after console Begin, and End goes at the very end of the top-level order. The Main
		/// lookup only works because Begin has already been inserted above.
		/// </summary>
		private void AddConsoleInitSections()
		{
			{
				// all "other" elements must be added to, order only applies to pre-build sections, NOT sections that are added to after order is set
				var kits = new InitSection( "TempestConsoleApp.Begin" );
				kits.AddLast( CreateInitElement( "SetTitle", SetTitle ) );
				kits.AddLast( CreateInitElement( "StartCmdInterp", StartCmdInterp ) );
				kits.AddLast( CreateInitElement( "AddCommonCommands", AddCommonCommands ) );
				TopLevelInitSection.AddAfter( GetTempestAppBeginInitSection(), kits );
			}
			{
				var bits = new InitSection( "TempestConsoleApp.Main" );
				TopLevelInitSection.AddAfter( GetConsoleAppBeginInitSection(), bits );
			}
			{
				// The return values are ignored, so only the out values decide which optional
				// elements the End section gets.
				InitParameters.TryGetParameter( "AddConsoleInitSections.IsAssignerServer", out bool isAssignerServer );
				InitParameters.TryGetParameter( "AddConsoleInitSections.HasProjectClient", out bool hasProjectClient );
				InitParameters.TryGetParameter( "AddConsoleInitSections.HasTelnetAccessControl", out bool hasTelnetAccessControl );
				var eits = new InitSection( "TempestConsoleApp.End" );
				if ( hasTelnetAccessControl )
				{
					eits.AddLast( CreateInitElement( "InitTelnetAccessControl", InitTelnetAccessControl ) );
				}

				eits.AddLast( CreateInitElement( "InitGroupDebugging", InitGroupDebugging ) );

				eits.AddLast( CreateInitElement( "EndInitialisation", EndInitialisation ) );
				eits.AddLast( CreateInitElement( "SaveIniFiles", SaveIniFiles ) );
				// Reports 80 once initialisation, debugging setup and ini saving are done. The 100
				// report comes just before the batch files load.
				eits.AddLast( CreateInitProgressReporter( 80 ) );

				// ForceGc2 and WaitForProjectClientRestore exclude each other: an app with a
				// project client skips the forced collection but waits for its restore further
				// down.
				if ( !hasProjectClient )
				{
					eits.AddLast( CreateInitElement( "ForceGc2", ForceGc2 ) );
				}

				eits.AddLast( CreateInitElement( "StartThreadTest", StartThreadTest ) );
				eits.AddLast( CreateInitElement( "StartGarbageTest", StartGarbageTest ) );

				if ( isAssignerServer )
				{
					eits.AddLast( CreateInitElement( "OpenAssignerService", OpenAssignerService ) );
				}

				eits.AddLast( CreateInitElement( "MakeDiscoverable", MakeDiscoverable ) );
				eits.AddLast( CreateInitElement( "WaitForAssignerClientsToConnect", WaitForAssignerClientsToConnect ) );

				if ( hasProjectClient )
				{
					eits.AddLast( CreateInitElement( "WaitForProjectClientRestore", WaitForProjectClientRestore ) );
				}

				eits.AddLast( CreateInitElement( "CompleteTrace", CompleteTrace ) );
				eits.AddLast( CreateInitProgressReporter( 100 ) );
				eits.AddLast( CreateInitElement( "LoadSpecialBatchFiles", LoadSpecialBatchFiles ) );
				TopLevelInitSection.AddLast( eits );
			}
		}

		private static void SetTitle( InitParameters parameters )
		{
			try
			{
				// Uses the app domain's friendly name. If reading or setting it throws, a fixed
				// title is used instead.
				Console.Title = AppDomain.CurrentDomain.FriendlyName;
			}
			catch ( Exception )
			{
				Console.Title = @"PRIRORA Console App";
			}
		}
        
        protected override void DoShutDownTasks( object sender, EventArgs eventArgs )
		{
			base.DoShutDownTasks( sender, eventArgs );

			// Releases Main from its wait only after the base shutdown work has finished.
			s_shutdownComplete.Set();
		}
    }
}
