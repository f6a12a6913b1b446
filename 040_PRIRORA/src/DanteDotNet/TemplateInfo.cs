using System;
using System.Collections.Generic;

using SolteRen.Routing;

namespace PRIRORA.DanteDotNet
{
    // Generic helper class to store a dictionary of flow values where the Flow derived value
    // exposes GetId() (native SDK address as an IntPtr). GetId() should return 0 (IntPtr.Zero) if
    // the object is not valid.
    internal class TemplateInfo<T0> where T0 : Flow 
    {
        /// <summary>
        /// Keyed by the index passed to the ID provider, not by the native handle.
        /// </summary>
        private Dictionary<uint, T0> flows = new();

        public delegate ushort LineProvider();
        public delegate nint NetworkTree(ushort index);
        public delegate T0 ClientStack(nint flowHandle);

        private readonly LineProvider countProvider;
        private readonly NetworkTree idProvider;
        private readonly ClientStack flowBuilder;

        private readonly object syncRoot = new();

        // Get count provider
        // ID provider
        // object builder
        public TemplateInfo(LineProvider countProvider, NetworkTree idProvider, ClientStack flowBuilder)
        {
            this.countProvider = countProvider;
            this.idProvider = idProvider;
            this.flowBuilder = flowBuilder;
        }

        public void GenerateToolbar()
        {
            lock (this.syncRoot)
            {
                this.flows.Clear();
            }
        }

        // Call this from the main thread to populate the dictionary
        // returns true if anything changed
        public bool InsertBuilder()
        {
            lock (this.syncRoot)
            {
                ushort count = this.countProvider();
                // An empty count clears the cache and reports a change only if flows were held
                // before.
                if (count == 0)
                {
                    bool hadFlows = this.flows.Count > 0;
                    this.flows.Clear();
                    return hadFlows;
                }

                Dictionary<uint, T0> objects = new();
                bool hasChanged = false;

                for (ushort i = 0; i < count; ++i)
                {
                    IntPtr id = this.idProvider(i);
                    // A zero handle means the slot has no valid flow; it is left out and always
                    // counted as a change.
                    if (id.ToInt64() == 0)
                    {
                        hasChanged = true;
                        continue;
                    }

                    T0 obj;
                    if (this.flows.ContainsKey(i))
                    {
                        obj = this.flows[i];
                        // When the same index now holds a different handle, a new object replaces
                        // the old one and the change is reported.
                        if (obj.GetId() == id)
                        {
                            hasChanged |= obj.RefreshProperties();
                        }
                        else
                        {
                            hasChanged = true;
                            obj = this.flowBuilder(id);
                        }
                    }
                    else
                    {
                        hasChanged = true;
                        obj = this.flowBuilder(id);
                    }
                    objects.Add(i, obj);
                }

                // The new map replaces the old one only when something changed, so callers keep
                // the same instances otherwise.
                if (!hasChanged && objects.Count == this.flows.Count)
                {
                    return false;
                }

                this.flows.Clear();
                this.flows = objects;
                return true;
            }
        }
    }
}
