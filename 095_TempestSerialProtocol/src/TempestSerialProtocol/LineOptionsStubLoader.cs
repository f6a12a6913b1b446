/*
 * Thread-safe port list with a change event. Adding, removing and disconnecting all ports change
 * the list under a lock on the list and raise the event only after leaving the lock, so handlers
 * never run while it is held. The snapshot property copies the list under the same lock.
 */
using System;
using System.Collections.Generic;

namespace TempestSerialProtocol
{
    public class LineOptionsStubLoader
    {
        private readonly List<SelectionSerializerStubLoader> ports = new List<SelectionSerializerStubLoader>();

        public LineOptionsStubLoader()
		{
		}

        public SelectionSerializerStubLoader[] DetachBookmark
        {
            get
            {
                lock (ports)
                {
                    return ports.ToArray();
                }
            }
        }

        public void JoinAspect(SelectionSerializerStubLoader port)
        {
            lock (this.ports)
            {
                this.ports.Add(port);
            }
            OnChanged();
        }

        public void UnregisterEditor(SelectionSerializerStubLoader port)
        {
            lock (this.ports)
            {
                this.ports.Remove(port);
            }
            OnChanged();
        }

        /// <summary>
        /// Disconnects each port and then clears the list. An empty list returns early without
        /// raising the event.
        /// </summary>
        public void InsertPane()
		{
			lock (ports) 
			{
                if (ports.Count == 0)
                {
                    return;
                }
                foreach (SelectionSerializerStubLoader ls in ports)
                {
                    ls.UnregisterEditor();
                }
                ports.Clear();
			}
			OnChanged ();
		}

		public event EventHandler cancelInitialized;

		private void OnChanged()
		{
			// Copying the handler to a local first keeps an unsubscribe between the null check and
			// the call from causing a null invocation.
			EventHandler ev = this.cancelInitialized;
			if (ev != null) ev(this, EventArgs.Empty);
		}
	}
}
