namespace IpMidi
{
	using System.Threading;
	using System.Diagnostics;

	using PRIRORA.UtilsLib;
	using PRIRORA.IpMidi.Daw;
	using System;

	/// <summary>
	/// Class implementing the Heartbeat part of the Hui protocol.
	/// </summary>
	internal class  HuiHeartbeatTransport : DawControlProtocolConnectionManager, IDisposable
	{
		/// <summary>
		/// Polled by the heartbeat thread, which exits its loop once this is set.
		/// </summary>
		private bool	disposed	= false;

        private bool			heartbeatEnabled		= true;
		private bool			sendingEnabled			= true;

		/// <summary>
		/// All times are milliseconds, matching TimeNow.
		/// </summary>
		private const int		connectionTimeout		= 8000;
		private const int		responseWait			= 500;
		private const int		lostWait				= 4000;

		private const int		pollInterval			= 200;

		/// <summary>
		/// Every ping sends the same immutable value 0 on port 0.
		/// </summary>
		private static readonly DawControlValue pingValue = new IntDawControlValue ( 0 );

		/// <summary>
		/// Starts at 0, so the link counts as lost until the first active sense arrives.
		/// </summary>
		private long			lastActiveSenseTime		= 0;

		private long			lastPingTime			= 0;



		private HbStates	state = HbStates.Idle;


		public enum HbStates
		{
			Idle,
			Connected,
			Pinging
		}	// HbStates


		//============================================
		/// <summary>
		/// Class implementing the Heartbeat part of the Hui protocol.
		/// </summary>
		/// <param name="controller"></param>
		public HuiHeartbeatTransport ( IDawControlInterface	controller )
		{
			Controller					= controller;

			HeartbeatEnabled			= true;


			// Background thread, so it does not keep the process alive; it stops when Disposed is
			// set or shutdown begins.
			Thread	keepAliveThread	= new Thread ( this.HeartbeatTask );

			keepAliveThread.IsBackground	= true;
			keepAliveThread.Name			= "HUI Heartbeat task";
			ThreadManager.Add ( keepAliveThread );
			keepAliveThread.Start();
		}	// public HuiHeartbeatTransport ()
		//============================================		

		public bool Disposed
		{
			get { return this.disposed; }
			set { this.disposed = value; }
		}	// public bool Disposed

		
		
		public bool HeartbeatEnabled
		{
			get { return heartbeatEnabled; }
			set { heartbeatEnabled = value; }
		}	// public bool HeartbeatEnabled

		
		
		/// <summary>
		/// The thread function; sends ping messages to HUI - keeping it alive.
		/// </summary>
		public void HeartbeatTask ()
		{
			// Add our thread structure
			ThreadManager.Add();

			while (!this.Disposed && !LifetimeManagement.ApplicationHasBegunShuttingDown)
			{
				if (sendingEnabled && heartbeatEnabled)
				{
					// Once connected or pinging, the link stays up until no active sense has been
					// seen for more than 8000 ms.
					if (state != HbStates.Idle)
					{
						if (this.TimeSinceLastActiveSense() > connectionTimeout)
						{
							SetState ( HbStates.Idle );
						}
						else if (	state == HbStates.Pinging 
									|| state == HbStates.Connected)
						{
							this.SendPing();
						}
					}
					else if (this.TimeSinceLastActiveSense() < connectionTimeout)
					{
						this.SendPing();
						SetState ( HbStates.Connected );
					}
					else
					{
						// Idle with no recent keep-alive: ping, wait 500 ms, and if a reply came,
						// wait a further 4000 ms before judging the link.
						this.SendPing();

						this.Wait	( responseWait );

						if (this.TimeSinceLastActiveSense() < responseWait)
						{
							this.Wait ( lostWait );

							if (this.TimeSinceLastActiveSense() > lostWait)
							{
								SetState ( HbStates.Pinging );
							}
						}
					}
				}
				
				// Each pass sleeps 200 ms, on top of any response or lost waits above.
				this.Wait ( pollInterval );
			}
		}	// public void HeartbeatTask ()

		private void Wait ( int milliseconds )
		{
			Thread.Sleep ( milliseconds );
		}

		private void SetState ( HbStates newState )
		{
			state = newState;
		}

		private long TimeSinceLastActiveSense ()
		{
			return this.TimeNow() - lastActiveSenseTime;
		}
		
		public void SendPing ()
		{
			var	delta	= this.TimeNow() - lastPingTime;

			// Rate-limits pings to at most one per 200 ms, even though the loop may call this on
			// every pass.
			if (delta > pollInterval)
			{
				lastPingTime = this.TimeNow();
				
				Controller.DawProtocolHandler.SendMessage ( 0 ,
															DawControlMessage.ActiveSensing ,
															pingValue );
			}
		}	// public void SendPing ()

		public override void ReceivedActiveSense ()
		{
			lastActiveSenseTime	= this.TimeNow();
		}	// public override void ReceivedActiveSense ()

		private static readonly long		clockBase	= DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
		private static readonly Stopwatch	clock		= Stopwatch.StartNew();

		public long TimeNow()
		{
			// Milliseconds from a monotonic clock, offset by the wall clock at startup; later
			// changes to the system clock do not affect elapsed-time comparisons.
			return clockBase + clock.ElapsedMilliseconds;
		}	// public long TimeNow()


		public void Dispose ()
		{
			this.Dispose(true);
		}	// public void Dispose ()

		
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Only sets the flag; the heartbeat thread stops at its next loop check, up to one
				// poll interval or more later.
				this.Disposed = true;
			}	// if (disposing)
		}	// protected virtual void Dispose()
	}	// class HuiHeartbeatTransport 
}	// namespace Prirora.IpMidi
