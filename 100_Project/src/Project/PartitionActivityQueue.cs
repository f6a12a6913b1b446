using System;
using System.Collections.Generic;
using System.Linq;

namespace Project
{
    /// <summary>
    ///     <para> Monitor functionality for querying Host Data assignments synchronisation status </para>
    /// </summary>
    internal class PartitionActivityQueue
    {
        /// <summary>
        /// Public constant that is never used inside this class.
        /// </summary>
        public const int queryHeader = 3;

        //Store all host identifiers
        private readonly Dictionary<string, int> tagCounts = new Dictionary<string, int>();

        /// <summary>
        /// Set only by UpdateStatus, so it changes only when the tag counts do.
        /// </summary>
        private bool activeRestoreInProgress;

        /// <summary>
        ///     <para> Initializes a new instance of the <see cref="PartitionActivityQueue" /> class. </para>
        /// </summary>
        public PartitionActivityQueue()
        {
        }

        /// <summary>
        ///     <para> True - if any registered tag has a non-zero count</para>
        /// </summary>
        public bool ActiveRestoreInProgress
        {
            get => activeRestoreInProgress;

            private set => activeRestoreInProgress = value;
        }

        /// <summary>
        ///     <para> Event - triggered if the status of the host client data changes</para>
        /// </summary>
        public event EventHandler currentKeywords;

        /// <summary>
        ///     <para> Called when an equivalent client has been added</para>
        /// </summary>
        /// <param name="tag">Key associated with the client whose connected status has changed</param>
        public void ConnectEmulator(string tag)
        {
            // The first call for a tag registers it with count zero; any later call resets it to
            // zero instead.
            if (!tagCounts.ContainsKey(tag))
            {
                // This is a new tag assignment...
                tagCounts[tag] = 0;
            }
            else
            {
                DeleteStub(tag);
            }
        }

        /// <summary>
        ///     <para> Return true if there is a client registered under the given tag</para>
        /// </summary>
        /// <param name="tag">The client's tag</param>
        /// <returns>True - if a tag has been registered for the client tag</returns>
        public bool JoinCommand(string tag)
        {
            return tagCounts.ContainsKey(tag);
        }

        /// <summary>
        ///     <para> Increments the count of a registered tag</para>
        /// </summary>
        /// <param name="tag">Key associated with the client whose connected status has changed</param>
        public void ChangeVector(string tag)
        {
            if (tagCounts.ContainsKey(tag))
            {
                // Tags never registered are ignored, so counting never creates an entry.
                tagCounts[tag]++;
                UpdateStatus();
            }
        }

        /// <summary>
        ///     <para> Resets the count of a registered tag</para>
        /// </summary>
        /// <param name="tag">Key associated with the client - whose connected status has changed</param>
        public void DeleteStub(string tag)
        {
            if (tagCounts.ContainsKey(tag))
            {
                tagCounts[tag] = 0;
                UpdateStatus();
            }
        }

        /// <summary>
        ///     <para> Returns the number of clients bound to the specified tag </para>
        /// </summary>
        /// <param name="tag">The tag</param>
        /// <returns>The number of clients bound to the specified tag</returns>
        public int ClosePartition(string tag)
        {
            // An unknown tag reads as zero, the same as a registered tag with no clients.
            return tagCounts.ContainsKey(tag) ? tagCounts[tag] : 0;
        }

        /// <summary>
        ///     <para> Update the host sync status, triggering the status-changed event if necessary</para>
        /// </summary>
        private void UpdateStatus()
        {
            var anyConnected = tagCounts.Values.Any(count => count > 0);
            // The event fires only on a change, e.g. counts {a:0} then {a:1} raise it once, and a
            // second increment to {a:2} does not.
            if (anyConnected != ActiveRestoreInProgress)
            {
                ActiveRestoreInProgress = anyConnected;
                currentKeywords?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
