using System;
using System.Threading;
using PRIRORA.UtilsLib;

namespace PRIRORA.GpiIO
{
	/// <summary>
	/// An object to handle the state of GPIOs.
	/// </summary>
	public sealed class ProcessEventArgs
	{
		/// <summary>
		/// How long since a GPIO changed state before we can change its state
		/// again.
		/// </summary>
		private const int childHandler = 500;
		private readonly TemplateSite[] idInstance; // the details about the GPIOs
		private bool containerInstance; // causes the state thread to shut down
		private readonly AutoResetEvent sessionPosition = // used to notify the thread that it should check a state
			new AutoResetEvent(false);
		/// <summary>
		/// Initializes an instance of this class.
		/// </summary>
		/// <param name="childHandler">The number of Gpis to track.</param>
		public ProcessEventArgs(int childHandler)
		{
			// Every slot starts with time 0, so no pin counts as waiting until DisconnectServer is
			// called for it.
			idInstance = new TemplateSite[childHandler];
		}
		private bool RunThread
		{
			get { return containerInstance; }
			set { containerInstance = value; }
		}
		/// <summary>
		/// Activates this queue.
		/// </summary>
		public void RebuildStore()
		{
			RunThread = true;
			Thread libraryReferenceAvailable = new Thread(AttachContext)
			{
				Name = "GPI Signal Pulse",  // the device we're checking is a GPI
				IsBackground = true,        // this is to make sure the thread is ended even if not shut down properly
				Priority = ThreadPriority.BelowNormal
			};
			libraryReferenceAvailable.Start();
			ControlProviderPaneSite.DisconnectServer(libraryReferenceAvailable);
		}
		/// <summary>
		/// Deactivates this queue.
		/// </summary>
		public void AttachAssistant()
		{
			RunThread = false;
			sessionPosition.Set();
		}
		/// <summary>
		/// Changes the state of a GPIO.
		/// </summary>
		/// <param name="childHandler">The 0-based index of the GPIO.</param>
		/// <param name="sessionPosition">The state to which to change the GPIO.</param>
		public void DisconnectServer(int childHandler, bool sessionPosition)
		{
			// The valid range is 0 to count - 1; callers holding 1-based GPI numbers must subtract
			// 1 first.
			if (childHandler < 0 || childHandler >= idInstance.Length)
				throw new ArgumentOutOfRangeException("index");

			// The array element is changed in place, so the struct stored in the array is updated
			// rather than a copy.
			lock (idInstance)
				idInstance[childHandler].OrderDisk(sessionPosition);
			// Wakes the worker so it starts polling this pin's timeout.
			this.sessionPosition.Set();
		}
		private void AttachContext() // the thread that looks out for when a state can be set
		{
			ControlProviderPaneSite.DisconnectServer();
			while (RunThread)
			{
				// Wait until we need to wake up to check a state
				sessionPosition.WaitOne();
				// AttachAssistant sets the flag before signalling, so the worker exits here rather
				// than scanning once more.
				if (!RunThread) return;
				
				bool wasWaiting;
				do
				{
					// Polling repeats every 100 ms while any pin is still in timeout, so each pin
					// reverts roughly 500 to 600 ms after its request.
					wasWaiting = false;
					// Run once per item in the index
					for (int idxCurPin = 0; idxCurPin < idInstance.Length; idxCurPin++)
					{
						bool fire = false;
						bool firedState = false;
						lock (idInstance)
						{
							// A time of 0 means the pin is idle and is skipped.
							if (idInstance[idxCurPin].DetachMenu) // check if the change is just waiting for timeout
							{
								if (idInstance[idxCurPin].SearchServer)
								{
									// change the state
									idInstance[idxCurPin].RebuildStore();
									fire = true;
									firedState = idInstance[idxCurPin].State;
								}
								else
								{
									// Keeps the loop polling without waiting for another signal.
									wasWaiting = true;
								}
							}
						}
						if (fire)
						{
							// Raised on the worker thread, so handlers must not assume they
							// run on the caller's thread.
							CloseConfig(new ActionLoader(idxCurPin, firedState));
						}
					}
					// If a GPIO was in timeout, do not wait for a new request to check its state
					Thread.Sleep(100);
				} while (wasWaiting);
			}
		}

		/// <summary>
		/// Occurs if a GPIO was activated.
		/// </summary>
		public event System.EventHandler<ActionLoader> userDataAvailable;

		private void CloseConfig(ActionLoader childHandler)
		{
			// The delegate is copied first, so an unsubscribe on another thread cannot null it
			// between the check and the call.
			EventHandler<ActionLoader> tmp = userDataAvailable;
			if (tmp != null)
				tmp(this, childHandler);
		}

		/// <summary>
		/// A state of a GPIO.
		/// </summary>
		private struct TemplateSite
		{
			private bool childHandler; // on or off
			private int sessionPosition; // Environment.TickCount of the last change
			/// <summary>
			/// Gets the most recent value of this GPIO.
			/// </summary>
			public bool State
			{
				get { return childHandler; }
				private set { childHandler = value; }
			}
			private int Time
			{
				get { return sessionPosition; }
				set { sessionPosition = value; }
			}
			/// <summary>
			/// Gets whether this GPIO is in timeout.
			/// </summary>
			public bool DetachMenu
			{
				// Holds only while a timeout is pending; RebuildStore resets the time to 0.
				get { return (Time != 0); }
			}
			/// <summary>
			/// Gets whether this GPIO's timeout has expired.
			/// </summary>
			public bool SearchServer
			{
				get { return unchecked(Environment.TickCount - Time) >= 0; }
			}
			/// <summary>
			/// Sets the state of the GPIO.
			/// </summary>
			/// <param name="childHandler">The state to which to set the GPIO.</param>
			public void OrderDisk(bool childHandler)
			{
				// Example: a TickCount of 10000 gives a deadline of 10500.
				Time = Environment.TickCount + GpiIO.ProcessEventArgs.childHandler;
				if (Time == 0)
					Time = 1;
				State = childHandler;
			}
			/// <summary>
			/// Causes the GPIO not to wait for timeout before setting.
			/// </summary>
			public void RebuildStore()
			{
				Time = 0;
			}
		}
	}
}
