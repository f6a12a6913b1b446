/*
 * Passes each integer input to every registered PluginType by calling NavigateDirectory with it;
 * other inputs are ignored.
 */
namespace GraphicsAssigner
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;

    internal class StreamStack : AssignerFunction
    {
        /// <summary>
        /// A set, so registering the same listener twice has no effect; it is also the lock object
        /// for registration and for snapshots.
        /// </summary>
        private HashSet<PluginType> listeners = new HashSet<PluginType>();

        public StreamStack(string name, AssignerRegularity regularity, int regular, int index)
            : base(name, regularity, regular, index, DisplayAs.SelectList, new IntValueEventArgs(-1), InputValidity.ValidWhenConnected, OutputValidity.ValidWhenConnected, DisplayUnits.Boolean, LedColourType.Invalid, true)
        {
        }

        internal void ConnectQueue(PluginType listener)
        {
            lock (this.listeners)
            {
                this.listeners.Add(listener);
            }
        }

        protected override void Input(ValueEventArgs e)
        {
            IntValueEventArgs args = e as IntValueEventArgs;
            if (args != null)
            {
                List<PluginType> safe;
                lock (this.listeners)
                {
                    // Listeners are copied under the lock and called outside it, so registration
                    // from another thread is not held up while listeners run, and the set is not
                    // changed during the loop.
                    safe = this.listeners.ToList();
                }
                foreach (PluginType pluginType in safe)
                {
                    pluginType.NavigateDirectory(args.IntValue);
                }
            }
        }
    }
}
