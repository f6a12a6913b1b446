using System;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.SyncCard;

namespace SyncCard
{
	/// <summary>
	/// Base for a card connection: holds the connection, its description and an update flag, all
	/// connection access guarded by lockHeader.
	/// </summary>
	internal abstract class FileProviderConditionSet
	{
		private static readonly SeverityTraceSource log = new SeverityTraceSource("ConnectionHandler");
		protected readonly string idPosition;
		protected readonly object lockHeader = new object();
		protected bool parentNode;
		protected TemplateHelperConditionSet logCount;
		protected string activeCategory;

		protected FileProviderConditionSet(string description)
		{
			idPosition = description;
		}

        /// <summary>
        /// Destructor.
        /// </summary>
		~FileProviderConditionSet()
		{
			// Runs on the finalizer thread; a connection that was already closed is left alone.
			if (logCount != null)
			{
				PrintPlugin();
			}
		}

		public bool DeleteAddin
		{
			get
			{
				lock (lockHeader)
				{
					// Taken under the lock so the check and the ConnectionOpen read see the same
					// connection object.
					return logCount != null && logCount.ConnectionOpen;
				}
			}
		}

		public virtual void DisableClient(string indent)
		{
			lock (lockHeader)
			{
				Console.WriteLine("{0}FTDI Description: {1}", indent, activeCategory ?? "No description. Not Connected?");
				Console.WriteLine("{0}Updating Firmware: {1}", indent, parentNode);
				if (logCount == null)
				{
					Console.WriteLine("{0}Connection: Connection NULL.", indent);
				}
				else
				{
					Console.WriteLine("{0}Connection:", indent);
					logCount.Show(indent + "  ");
				}
			}
		}

        /// <summary>
        /// Close any currently open connection.
        /// </summary>
		internal void PrintPlugin()
		{
			// Closing twice is tolerated: the second call logs and returns without touching
			// anything.
			lock (lockHeader)
			{
				if (logCount == null)
				{
					log.TraceEvent(TraceEventType.Error, 0, "CloseConnection: Asked to close already closed card.");
					return;
				}
				log.TraceEvent(TraceEventType.Information, 0, "CloseConnection: Closing connection {0}", logCount.Serial);
				logCount.Close();
				// Cleared so later calls see the card as closed and DeleteAddin reports false.
				logCount = null;
				activeCategory = null;
			}
		}

        /// <summary>
        /// Returns a description of the FTDI chip to allow us to select which one we want to talk to.
        /// </summary>
		internal string UnregisterSelection
		{
			get
			{
				return idPosition;
			}
		}
	}
}
