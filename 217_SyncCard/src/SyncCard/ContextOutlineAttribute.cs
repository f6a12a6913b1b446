namespace SyncCard
{
using System;
using System.Diagnostics;

using PRIRORA.ValdaRio;
using PRIRORA.Severity;

/// <summary>
/// Logic to manage a single Sync or Tempest card
/// Provides a raw translation of the native Sync Card communication protocol with
/// no filtering or behaviour - it is up to derived classes to provide appropriate behaviour.
/// </summary>
internal abstract class ContextOutlineAttribute
{
    #region Private Fields

    /// <summary>
    /// Trace source for this class
    /// </summary>
    private static readonly SeverityTraceSource trace = new SeverityTraceSource("ConnectionHandler");

    /// <summary>
    /// Lock object to protect communication between main methods
    /// </summary>
    /// <remarks> 
    /// These methods will be called from multiple threads, and all accesses to connection must be via
    /// methods that lock on this object.
    /// </remarks>
    protected readonly object nextValues = new object();

    /// <summary>
    /// Description of the opened card, or null if no card is open
    /// </summary>
    protected string messageInstance;

    /// <summary>
    /// The current open connection to the card or null if no connection to the card
    /// </summary>
    protected ProcessStreamOutlineAttribute nextSyncObject;

    /// <summary>
    /// Whether the card firmware is being updated
    /// </summary>
    protected bool previousSession;

    /// <summary>
    /// The name of the card
    /// </summary>
    protected readonly string handlerLength;

    #endregion

    /// <summary>
    /// Initializes a new instance of the <see cref="ContextOutlineAttribute"/> class. 
    /// </summary>
    /// <param name="cardName">
    /// The name of the card.
    /// </param>
    protected ContextOutlineAttribute(string cardName)
    {
        handlerLength = cardName;
    }

    /// <summary>
    /// Finalizes an instance of the <see cref="ContextOutlineAttribute"/> class. 
    /// </summary>
    ~ContextOutlineAttribute()
    {
        // calling Close will close the connection.  If the connection is sitting open waiting for card
        // response, it will be released, causing that thread to receive exception and terminate
        if (this.nextSyncObject != null)
        {
            SearchSelection();
        }
    }

    /// <summary>
    /// Gets a value indicating whether the card is connected
    /// </summary>
    public bool PublishDialog
    {
        get
        {
            lock (nextValues)
            {
                // Connected only when a connection object exists and it still reports itself open;
                // a closed but not yet released connection counts as disconnected.
                return this.nextSyncObject != null && this.nextSyncObject.ConnectionOpen;
            }
        }
    }

    /// <summary>
    /// Writes the card state to the console, each line prefixed by the given indent.
    /// </summary>
    public virtual void RemovePlugin(string indent)
    {
        // The connection can be closed and set to null by another thread, so the description,
        // the null check and Show must happen under the same lock.
        lock (nextValues)
        {
            Console.WriteLine(indent + "FTDI Description: " + (this.messageInstance ?? "No description. Not Connected?"));
            Console.WriteLine($"{indent}Updating Firmware: {this.previousSession}");

            if (this.nextSyncObject != null)
            {
                Console.WriteLine(indent + "Connection:");
                this.nextSyncObject.Show(indent + "  ");
            }
            else
            {
                Console.WriteLine(indent + "Connection: Connection NULL.");
            }
        }
    }

    /// <summary>
    /// Closes and releases the connection under the lock. Calling it with no open connection
    /// changes nothing and only logs an error, so repeated calls are harmless.
    /// </summary>
    internal void SearchSelection()
    {
        lock (this.nextValues)
        {
            if (this.nextSyncObject != null)
            {
                trace.TraceEvent(TraceEventType.Information, 0, "CloseConnection: Closing connection {0}", this.nextSyncObject.DeviceCommunication.Identifier);
                this.nextSyncObject.Close();
                // Clearing the reference makes PublishDialog report disconnected and lets a later
                // close take the already-closed branch.
                this.nextSyncObject = null;
                // The description belongs to the open card, so it is cleared together with the
                // connection.
                this.messageInstance = null;
            }
            else
            {
                trace.TraceEvent(TraceEventType.Error, 0, "CloseConnection: Asked to close already closed card.");
            }
        }
    }

    /// <summary>
    /// Gets the card name
    /// </summary>
    internal string BuildRegistry { get { return this.handlerLength; } }
}
}
