/*
 * Sends startup progress to the system start sequencer client while a derived class blocks on a
 * wait. WaitWhilstSendingProgressToSssClient starts a one-shot timer, runs BlockingWaitAction and
 * stops the timer in a finally block. Each tick sends the current progress, steps it towards the
 * maximum and re-arms the timer. Two waits are supplied: one for assigner clients and one for a
 * project client's initial restore. Exceptions from the wait are traced rather than thrown.
 */
namespace PRIRORA.TempestAppInit
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Threading;
	using AssignerNetworked;
	using NetworkTypes;
	using Severity;
	using SystemStartSequencerClientLib = PRIRORA.SystemStartSequencerClientLib;
	using ThreadManagerLib = PRIRORA.UtilsLib.ThreadManager;


	public abstract class WaitActionWithProgress
	{
		/// <summary>
		/// Ten seconds between sends. The first send comes ten seconds after the wait starts, so a
		/// shorter wait sends nothing.
		/// </summary>
		private readonly TimeSpan _period = TimeSpan.FromSeconds( 10 );
		protected readonly object LockObject = new object();
		private int _progress;
		private readonly int _endProgress;
		private Timer _progressTimer;

		protected static readonly SeverityTraceSource Trace = new SeverityTraceSource( "WaitActionWithProgress", SourceLevels.Warning );
		protected abstract void BlockingWaitAction();

		protected WaitActionWithProgress( int initialProgress, int maxProgress )
		{
			// initialProgress must be below maxProgress. For example, 80 and 90 sends 80, 81 and
			// so on up to 90, then 90 on every later tick, ten seconds apart.
			UtilsLib.PriroraAssert.Assert(initialProgress < maxProgress);
			_progress = initialProgress;
			_endProgress = maxProgress;
		}

		public void WaitWhilstSendingProgressToSssClient()
		{
			try
			{
				Startimer();
				BlockingWaitAction();
			}
			catch ( Exception e )
			{
				// must not die whilst waiting - otherwise we notify SSS that startup was not completed
				Trace.TraceEvent( TraceEventType.Error, 0, string.Format( "WaitWhilstSendingProgressToSssClient threw {0}", e ) );
			}
			finally
			{
				StopTimer();
			}
		}

		protected void Startimer()
		{
			lock ( LockObject )
			{
				// The timer is due after one period and has an infinite repeat interval, so ticks
				// never overlap. UpdateStub re-arms it after each send.
				_progressTimer = new Timer( UpdateStub, null, _period, Timeout.InfiniteTimeSpan );
			}
		}

		protected void StopTimer()
		{
			lock ( LockObject )
			{
				// The null check lets StopTimer be called more than once.
				if ( _progressTimer != null )
				{
					_progressTimer.Dispose();
					_progressTimer = null;
				}
			}
		}

		private void UpdateStub( object state )
		{
			// name dude
			string timerCbForWhat = GetType().Name;
			try
			{
				ThreadManagerLib.AddAndSetDebugName( "SendProgressWhileWaiting." + timerCbForWhat );

				Trace.TraceEvent( TraceEventType.Information, 0, $"SendProgressWhileWaiting.{timerCbForWhat} sending progress {_progress}" );

				SystemStartSequencerClientLib.SystemStartSequencerClient.SendStartProgressIfStartedBySss( _progress );
				if ( _progress < _endProgress )
				{
					_progress++;
				}
			}
			catch ( Exception ex )
			{
				Trace.TraceEvent( TraceEventType.Error, 0, String.Format( "SendProgressWhileWaiting.{0} Exception: {1}", timerCbForWhat, ex ) );
			}
			finally
			{
				lock ( LockObject )
				{
					// The timer is re-armed under the same lock StopTimer uses. A tick that ends
					// after StopTimer sees null and does not restart a disposed timer.
					if ( _progressTimer != null )
					{
						_progressTimer.Change( _period, Timeout.InfiniteTimeSpan );
					}
				}
				ThreadManagerLib.ClearDebugName();
			}
		}
	}


	public class WaitForAssignerWithProgress : WaitActionWithProgress
	{
		private readonly ConnectedAssigner _assigner;
		private readonly int _timeout;
		private readonly int _clientTimeout;
		private readonly List<ServerLocation> _ignoreList;

		public WaitForAssignerWithProgress( ConnectedAssigner assigner, int initialProgress, int maxProgress,
		                                    int connectionTimeout, int functionTimeout,
		                                    List<ServerLocation> ignoreList = null ) : base( initialProgress, maxProgress )
		{
			_assigner = assigner;
			// A null ignoreList becomes a fresh list. A supplied list is used as is and gains the
			// Ssetup key in BlockingWaitAction.
			_ignoreList = ignoreList ?? new List<ServerLocation>();
			_timeout = connectionTimeout;
			_clientTimeout = functionTimeout;
		}

		protected override void BlockingWaitAction()
		{
			// Wait on SSetup connection
			_ignoreList.Add( ServerLocation.FunctionsServerSsetupKey );
			// First waits for all clients not on the ignore list, using the connection timeout. If
			// the functions server is not among the clients returned, a second wait targets it
			// alone with the function timeout.
			if ( !_assigner.WaitForAssignerClientsToConnect( _timeout, _ignoreList ).Contains( ServerLocation.FunctionsServer ) )
			{
				_assigner.WaitForClientsFunctionsToConnect( ServerLocation.FunctionsServer, _clientTimeout );
			}
		}
	}

    public class WaitForProjectClientLoadWithProgress : WaitActionWithProgress
    {
        private readonly IProjectClient _client;
        private const double TimeoutInMinutes = 2d;

        public WaitForProjectClientLoadWithProgress(IProjectClient client, int initialProgress, int maxProgress) 
			: base(initialProgress, maxProgress)
        {
            _client = client;
        }

        protected override void BlockingWaitAction()
        {
            // Waits up to two minutes. A timeout is only traced, so the progress timer stops and
            // startup continues.
            if (_client.WaitForInitialClientRestore(TimeSpan.FromMinutes(TimeoutInMinutes)) == false)
            {
                Trace.TraceEvent( TraceEventType.Error, 0, "Timed out waiting for the showfile client to finish the initial restore.");
            }
        }
    }
}
