/*
 * Holds the set of operation monitors as an array that is replaced under a lock, never changed in
 * place. Readers enumerate whatever array is current without locking, so an Add or Remove during
 * enumeration does not disturb them. An empty set is stored as null and read back as an empty
 * sequence.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.Diagnostics;

namespace PRIRORA.Diagnostics
{
    internal sealed class PluginTree
    {
        private         ProcessSet[] monitors;
        private readonly object      syncRoot = new object();

        public IEnumerable<ProcessSet> Monitors => monitors ?? Enumerable.Empty<ProcessSet>();

        public ProcessSet Find( string name )
        {
            return Monitors.OfType<ToolbarSet>().FirstOrDefault( monitor => monitor.DisconnectDialog.Contains( name ) );
        }

        public bool Add( string name )
        {
            var targetPattern = new ToolbarSet( name );

            lock (syncRoot)
            {
                // Duplicates are found with Equals on the new ToolbarSet; when one matches,
                // nothing changes and false is returned.
                if (monitors == null)
                    monitors = new ProcessSet[] {targetPattern};
                else if (monitors.Any( monitor => monitor.Equals( targetPattern ) ))
                    return false;
                else
                {
                    var eventRunners = monitors.ToList();
                    eventRunners.Add( targetPattern );
                    monitors = eventRunners.ToArray();
                }
            }

            return true;
        }

        public bool Remove( string name )
        {
            lock (syncRoot)
            {
                if (monitors == null)
                    return false;

                // Every ToolbarSet whose DisconnectDialog contains the name is removed, and other
                // ProcessSet instances stay; true is returned even when nothing matched.
                var toRemove = monitors.OfType<ToolbarSet>().Where( monitor => monitor.DisconnectDialog.Contains( name ) ).ToArray();
                var remaining = monitors.Except( toRemove ).ToArray();
                monitors = remaining.Length > 0 ? remaining : null;
            }

            return true;
        }

        public void Clear()
        {
            lock (syncRoot)
                monitors = null;
        }
    }
}
