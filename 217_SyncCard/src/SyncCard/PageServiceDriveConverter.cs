using System;
using System.Diagnostics;

using PRIRORA.Severity;
using PRIRORA.ValdaRio;
using PRIRORA.RalneRen.Platform;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

using PRIRORA.SyncCard;

namespace SyncCard
{
    abstract class SyncCardCommonBase
    {
        /// <summary>
        /// Set while the card's firmware is being updated; printed by InsertControl.
        /// </summary>
        protected bool reasonCount;		//* Firmware update in progress		

        protected SyncCardPriroraConnection syncObjectLength;		// Instance of connection
        protected readonly String cardName;		// Name (serial number) of the card 
        protected String ftdiDescription;		// FTDI description of the card

        /// <summary>
        /// Guards syncObjectLength and ftdiDescription, so checking, closing and clearing the
        /// connection happen as one step.
        /// </summary>
        protected readonly Object activeKeywords = new Object();

        protected SyncCardCommonBase(String name)
        {
            cardName = name;
        }

        #region Debug

        static readonly SeverityTraceSource trace = new SeverityTraceSource("ConnectionHandler");

        /// <summary>
        /// Closes any open connection when collected.
        /// </summary>
        ~SyncCardCommonBase()
        {
            if (syncObjectLength != null)
            {
                SearchVector();
            }
        }

        /// <summary>
        /// Determine if the connection to the ftdi for the card is open.
        /// </summary>
        public bool Connected
        {
            get
            {
                lock (activeKeywords)
                {
                    // Both checks sit under the lock, so a concurrent SearchVector cannot clear
                    // the field between them.
                    return syncObjectLength != null && syncObjectLength.ConnectionOpen;
                }
            }
        }

        /// <summary>
        /// Writes the card state to the console, each line prefixed by indent; the connection is
        /// shown under the lock.
        /// </summary>
        public virtual void InsertControl(String indent)
        {
                lock (activeKeywords)
                {
                    Console.WriteLine(indent + "FTDI Description: " + (ftdiDescription ?? "No description. Not Connected?"));
                    Console.WriteLine(String.Format("{0}Updating Firmware: {1}", indent, reasonCount));

                    if (syncObjectLength == null)
                    {
                        Console.WriteLine(indent + "Connection: Connection NULL.");
                    }
                    else
                    {
                        Console.WriteLine(indent + "Connection:");
                        syncObjectLength.Show(indent + "  ");
                    }
                }
        }

        #endregion


        /// <summary>
        /// Close the Connection to the Sync Card
        /// </summary>
        internal void SearchVector()
        {
            // Safe to call repeatedly: the second call finds the field null and logs instead of
            // throwing.
            lock (activeKeywords)
            {
                if (syncObjectLength == null)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "CloseConnection: Asked to close already closed card.");
                    return;
                }
                trace.TraceEvent(TraceEventType.Information, 0, "CloseConnection: Closing connection {0}", syncObjectLength.DeviceCommunication.Identifier);
                syncObjectLength.Close();
                // Cleared so Connected reports closed and later closes are no-ops.
                syncObjectLength = null;
                ftdiDescription = null;
            }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        internal String Name
        {
            get { return cardName; }
        }
    }
}
