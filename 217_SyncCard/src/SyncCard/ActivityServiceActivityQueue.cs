using System;
using System.Diagnostics;

namespace SyncCard
{
	/// <summary>
	/// Base for a named card link; every access to the connection and its description goes through
	/// the timerMap lock.
	/// </summary>
	internal abstract class ActivityServiceActivityQueue
	{
		protected bool currentKeywords;
		protected ProjectSetActivityQueue firstUserData;
		protected readonly string nodeLength;
		protected string nextReason;
		protected readonly object timerMap = new object();

		//---------------------------------------------------------------------------------
		protected ActivityServiceActivityQueue(string name)
		{
			nodeLength = name;
		}

		private static readonly PRIRORA.Severity.SeverityTraceSource trace = new PRIRORA.Severity.SeverityTraceSource("ConnectionHandler");

		/// <summary>
		/// In case Close is not explicitly called, destructor needs to close connection.
		/// </summary>
		~ActivityServiceActivityQueue()
		{
			if (firstUserData != null)
			{
				SaveConnection();
			}
		}

		public bool JoinBitmap
		{
			get
			{
				lock (timerMap)
				{
					// Reported as joined only while a connection object exists and reports itself
					// open.
					return (firstUserData != null) && firstUserData.ConnectionOpen;
				}
			}
		}

		/// <summary>
		/// Console output of the object's state.
		/// </summary>
		/// <param name="leadingWhiteSpace">Lead each line of output by leadingWhiteSpace.</param>
		public virtual void PublishView(string leadingWhiteSpace)
		{
			lock (timerMap)
			{
				// The description is read under the lock, so it matches the connection shown
				// below it.
				Console.WriteLine(leadingWhiteSpace + "FTDI Description: " + (nextReason ?? "No description. Not Connected?"));
				Console.WriteLine($"{leadingWhiteSpace}Updating Firmware: {currentKeywords}");

				if (firstUserData is null)
				{
					Console.WriteLine(leadingWhiteSpace + "Connection: Connection NULL.");
				}
				else
				{
					Console.WriteLine(leadingWhiteSpace + "Connection:");
					firstUserData.Show(leadingWhiteSpace + "  ");
				}
			}
		}

		/// <summary>
		/// Close the serial port.
		/// </summary>
		internal void SaveConnection()
		{
			lock (timerMap)
			{
				// Closing twice is harmless: the second call logs an error and returns without
				// touching the connection.
				if (firstUserData == null)
				{
					trace.TraceEvent(TraceEventType.Error, 0, "CloseConnection: Asked to close already closed card.");
					return;
				}

				trace.TraceEvent(TraceEventType.Information, 0, "CloseConnection: Closing connection {0}", firstUserData.DeviceCommunication.Identifier);
				firstUserData.Close();
				// The connection and its description are cleared together so state output reports
				// the link as not connected.
				firstUserData = null;
				nextReason = null;
			}
		}

		internal string ToggleWindow => nodeLength;
	}
}
