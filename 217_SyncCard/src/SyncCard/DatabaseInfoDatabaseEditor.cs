/*
 * Holds one connection object, its description and an update-in-progress flag, and guards them
 * with a single lock. Callers can ask whether the connection is open, print a status dump, or
 * close the connection. Closing traces the serial, closes the connection, then clears both the
 * connection and the description. The finalizer closes any connection that is still set.
 */
using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace SyncCard
{
	internal abstract class DatabaseInfoDatabaseEditor
	{
		/// <summary>
		/// Lock object taken by BuildDialog, SaveTreeNode and RemoveMethod around every read or
		/// change of the connection and description.
		/// </summary>
		protected readonly object captionEnabled = new object();
		protected readonly string managerID;

		protected string activeManager;
		protected bool uriAvailable;
		protected AddinEventArgsDatabaseEditor nextContainer;

		protected DatabaseInfoDatabaseEditor(string id)
		{
			managerID = id;
		}

		/// <summary>
		/// The finalizer closes any connection still open.
		/// </summary>
		~DatabaseInfoDatabaseEditor()
		{
			// The null check keeps a collected, already-closed instance from logging the "already
			// closed" error.
			if (nextContainer != null)
			{
				RemoveMethod();
			}
		}

		public bool BuildDialog
		{
			get
			{
				lock (captionEnabled)
				{
					// A null connection yields false instead of throwing, so this is true only
					// when a connection exists and reports itself open.
					return (nextContainer != null) && nextContainer.ConnectionOpen;
				}
			}
		}

		public virtual void SaveTreeNode(string indent)
		{
			lock (captionEnabled)
			{
				// A null description prints the placeholder text, which is what a closed or
				// never-opened connection shows.
				Console.WriteLine("{0}FTDI Description: {1}", indent, activeManager ?? "No description. Not Connected?");
				Console.WriteLine("{0}Updating Firmware: {1}", indent, uriAvailable);
				if (nextContainer == null)
				{
					Console.WriteLine("{0}Connection: Connection NULL.", indent);
				}
				else
				{
					Console.WriteLine("{0}Connection:", indent);
					nextContainer.Show(indent + "  ");
				}
			}
		}

		private static readonly SeverityTraceSource trace = new SeverityTraceSource("ConnectionHandler");

		internal void RemoveMethod()
		{
			lock (captionEnabled)
			{
				if (nextContainer == null)
				{
					// A repeated close is logged and ignored; no state changes.
					trace.TraceEvent(TraceEventType.Error, 0, "CloseConnection: Asked to close already closed card.");
					return;
				}

				trace.TraceEvent(TraceEventType.Information, 0, "CloseConnection: Closing connection {0}", nextContainer.Serial);
				nextContainer.Close();
				// Clearing the reference makes BuildDialog return false, SaveTreeNode print
				// "Connection NULL" and the finalizer skip closing.
				nextContainer = null;
				activeManager = null;
			}
		}

		internal string DetachProcess => managerID;
	}
}
