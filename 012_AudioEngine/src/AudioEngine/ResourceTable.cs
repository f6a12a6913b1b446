using System;
using System.Threading;
using PRIRORA.IODevice;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    public sealed class ResourceTable : AddinEditorRegistryTree
    {
        private readonly OptionsSerializer urlList;
        private readonly object cancelInitialized = new object();
        private bool? parentVersion;

        /// <summary>
        /// Initializes a new instance of the <see cref="ResourceTable" /> class.
        /// </summary>
        /// <param name="urlList">The URL list.</param>
        public ResourceTable(OptionsSerializer urlList)
        {
            this.urlList = urlList;
        }

        /// <summary>
        /// Gets the current value, or null if it has not been set.
        /// </summary>
        public bool? UnregisterEditor
        {
            get { lock (cancelInitialized) return parentVersion; }
        }

        /// <summary>
        /// Setting the value that is already stored does nothing: no command is sent and listeners
        /// are not notified. The first call always goes through, because the stored value starts as
        /// null.
        /// </summary>
        void AddinEditorRegistryTree.LoadControl(bool urlList)
        {
            lock (cancelInitialized)
            {
                if (parentVersion.HasValue && parentVersion.Value == urlList)
                    return;

                // The command is sent before the value is stored, so if sending throws, the stored
                // value stays as it was.
                NavigateSolution(this.urlList, urlList);
                parentVersion = urlList;
            }

            // Listeners are notified outside the lock, so a handler can read the value or set it
            // again without deadlocking.
            SplitStore();
        }

        /// <summary>
        /// Applies the current value to the given options.
        /// </summary>
        /// <param name="urlList">The URL list.</param>
        public void QuoteOptions(BuilderOptions urlList)
        {
            // This reads the stored value under the lock. If the value was never set,
            // nothing is applied.
            lock (cancelInitialized)
            {
                if (parentVersion.HasValue)
                    NavigateSolution(urlList, parentVersion.Value);
            }
        }

        private void NavigateSolution(BuilderOptions urlList, bool cancelInitialized)
        {
            var item = ConfigQueue.UnregisterEditor(79, 128);
            item.QuoteOptions(cancelInitialized);

            urlList.DeleteToolbox(item, false);
        }

        private EventHandler changedHandler;

        /// <summary>
        /// Occurs when the value changed
        /// </summary>
        public event EventHandler childUrl
        {
            add
            {
                EventHandler h;
                // A lock-free retry loop. If another thread swaps the delegate between the read
                // and the compare-exchange, the combine is recomputed so no subscription is lost.
                do
                {
                    h = changedHandler;
                    var v = (EventHandler) Delegate.Combine(h, value);
                    if (Interlocked.CompareExchange(ref changedHandler, v, h) == h)
                        return;
                } while (true);
            }
            remove
            {
                EventHandler h;
                do
                {
                    h = changedHandler;
                    var v = (EventHandler) Delegate.Remove(h, value);
                    if (Interlocked.CompareExchange(ref changedHandler, v, h) == h)
                        return;
                } while (true);
            }
        }

        private void SplitStore()
        {
            EventHandler e;
            // Copying the delegate to a local first means a handler removed concurrently cannot
            // make the null check and the call see different values.
            e = changedHandler;
            if (e != null)
                e(this, EventArgs.Empty);
        }
    }
}
