using System;
using System.Threading;
using PRIRORA.IODevice;
using PRIRORA.SerialFramework;

namespace SyncCard
{
	/// <summary>
	/// Base for a card reached over a serial link; managerToken being non-null is the only sign the
	/// connection is open, and every read or write of it takes the lock.
	/// </summary>
	public abstract class StreamCollectionServerLayout : ClientSetServerLayout 
	{
		protected bool fontInitializedAndsyncObjectCache;
		protected readonly string filterInstanceAndsyncObjectCache;
		protected string lineInitializedAndsyncObjectCache;
		protected readonly object syncObjectAndsyncObjectCache = new object();
		protected AddinScopeServerLayout managerToken;


		/// <summary>
		/// One trace source shared by all card instances, with all levels enabled.
		/// </summary>
		private static readonly PRIRORA.Severity.SeverityTraceSource firstName = new PRIRORA.Severity.SeverityTraceSource("MultiFormatIoCard", System.Diagnostics.SourceLevels.All, true, false);
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="nextPropStore">Shortcode name of client expected by card.</param>
		protected StreamCollectionServerLayout(string nextPropStore)
		{
		    filterInstanceAndsyncObjectCache = nextPropStore;
		}

		/// <summary>
		/// Destructor
		/// </summary>
		~StreamCollectionServerLayout()
		{
            // Finalizer closes the link if it was left open.
            if (managerToken != null)
            {
                ExitView();
            }
		}

		/// <summary>
		/// Returns True if the FTDI card is connected. Includes connection state of the FTDI configuration before the FTDI connection has been established.
		/// </summary>
		public bool ConnectActivator
		{
			get
			{
				// Passing the flag by ref lets finally release the lock only if it was actually
				// taken, even if Enter is interrupted.
				bool lockTakenAndvalue = false;
				bool writtenAndvalue;

				try
				{
					Monitor.Enter(syncObjectAndsyncObjectCache, ref lockTakenAndvalue);
					writtenAndvalue = managerToken != null;
				}
				finally
				{
					if (lockTakenAndvalue)
						Monitor.Exit(syncObjectAndsyncObjectCache);
				}

				return writtenAndvalue;
			}
		}

		/// <summary>
		/// Prints card connection diagnostics into the console.
		/// </summary>
		public virtual void OpenFunction(string nextPropStore)
		{
			bool lockTakenAndvalue = false;

			try
			{
				Monitor.Enter(syncObjectAndsyncObjectCache, ref lockTakenAndvalue);

				Console.WriteLine("{0}FTDI Description: {1}", nextPropStore, lineInitializedAndsyncObjectCache);
				Console.WriteLine("{0}Updating Firmware: {1}", nextPropStore, fontInitializedAndsyncObjectCache);

				if (managerToken == null)
				{
                    Console.WriteLine("{0}Connection: NOT CONNECTED", nextPropStore);

					return;
				}

                Console.WriteLine("{0}Connection:", nextPropStore);

				// Nested diagnostics get the prefix plus two spaces so they indent under the
				// Connection line.
				managerToken.AttachNode(nextPropStore + "  ");
			}
			finally
			{
				if (lockTakenAndvalue)
					Monitor.Exit(syncObjectAndsyncObjectCache);
			}
		}

		protected static void AddActivity(string nextPropStore, bool[] syncObjectCache)
		{
			for (int writtenAndvalue = 0; writtenAndvalue < syncObjectCache.Length; writtenAndvalue++)
			{
				// Indices print one-based, so element 0 shows as [1].
				Console.WriteLine("{0}[{1}]: {2}", nextPropStore, writtenAndvalue + 1, syncObjectCache[writtenAndvalue]);
			}
		}

		/// <summary>
		/// Closes the connection to the card.
		/// </summary>
		/// <remarks>If the connection has already been closed, calling this routine has no effect.</remarks>
		internal virtual void ExitView()
		{
			bool lockTakenAndvalue = false;

			try
			{
				Monitor.Enter(syncObjectAndsyncObjectCache, ref lockTakenAndvalue);

				if (managerToken  == null)
				{
					// A second close only logs an error and returns, so repeated closes are
					// harmless.
					firstName.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "CloseConnection: Asked to close already closed card.");
					return;
				}
                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(System.Diagnostics.TraceEventType.Start, 0, "CloseConnection: Closing connection {0}", managerToken.InsertSymbol);
                firstName.TraceEvent(System.Diagnostics.TraceEventType.Stop, 0, "CloseConnection: Closing connection {0}", managerToken.InsertSymbol);

                // The connection is released before the field is cleared, both under the lock, so
                // no reader sees a half-closed card as connected.
                managerToken.CleanAddin();
				managerToken = null;
			}
			finally
			{
				if (lockTakenAndvalue)
					Monitor.Exit(syncObjectAndsyncObjectCache);
			}
		}

		internal string OrderAssembly
		{
		    get { return filterInstanceAndsyncObjectCache; }
		}
	}
}
