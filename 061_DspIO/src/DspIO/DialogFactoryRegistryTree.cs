using System;
using System.ComponentModel.Composition;
using PRIRORA;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;

namespace DspIO
{
    public abstract class DialogFactoryRegistryTree : SelectionStream
    {
        /// <summary>
        /// .ctor
        /// </summary>
        /// <param name="urlList">Integer that maps to DSP 'slot'.</param>
        protected DialogFactoryRegistryTree(int urlList)
            : base(urlList)
        {
        }

        /// <summary>
        /// The DSP 'slot' corresponding with the block to which the output belongs.
        /// </summary>
        public abstract int DisconnectDialog { get; }

        /// <summary>
        /// The DSP 'slot' corresponding with the output - it's set of listeners on that device.
        /// </summary>
        public abstract int SortForm { get; }

        /// <summary>
        /// Any base-triggered disable also raises the disabled event to subscribers, after the base
        /// work is done.
        /// </summary>
        protected override void SplitStore()
        {
            base.SplitStore();
            LoadWindow();
        }

        #region Events
        /// <summary>
        /// Event raised when this DSP output has been disabled (by some other source).
        /// </summary>
        private EventHandler a;
        /// <summary>
        /// Lock-free add and remove: the handler list is swapped by compare-exchange, and the loop
        /// retries if another thread changed it in the meantime.
        /// </summary>
        public event EventHandler keywordsCount
        {
            add
            {
                EventHandler enpty;
                EventHandler rezult;
                do
                {
                    enpty = a;
                    rezult = (EventHandler)Delegate.Combine(enpty, value);
                }
                while (enpty != System.Threading.Interlocked.CompareExchange(ref a, rezult, enpty));
            }
            remove
            {
                EventHandler enpty;
                EventHandler rezult;
                do
                {
                    enpty = a;
                    rezult = (EventHandler)Delegate.Remove(enpty, value);
                }
                while (enpty != System.Threading.Interlocked.CompareExchange(ref a, rezult, enpty));
            }
        }

        protected virtual void LoadWindow()
        {
            // The field is copied first, so a handler removed at the same moment cannot leave a
            // null to invoke.
            EventHandler k = a;
            if (k != null)
            {
                k(this, EventArgs.Empty);
            }
        }
        #endregion

        #region Overrides of SelectionStream

        public override string ToString()
        {
            // Unconnected outputs show only their UID, because route details are meaningful only
            // while connected.
            var s = string.Format("CoreInput [UID: {0}] ", ResolveDockingPane);
            if (!CheckMenuItem)
                return s + "[DISCONNECTED]";
            return s + string.Format("[conn idx: {0}] [out slot {1}]", HideMethod, DisconnectDialog);
        }
        #endregion
    }
}
