using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.Diagnostics
{
    /// <summary>A thread-safe registry of <see cref="StreamInvoker"/> handlers.</summary>
    internal sealed class DialogProvider
    {
        /// <summary>The registered handlers.</summary>
        private StreamInvoker[] handlers;

        /// <summary>The syncronization object.</summary>
        private readonly object syncRoot = new object();

        /// <summary>Gets all of the registered handlers.</summary>
        public IEnumerable<StreamInvoker> SelectPartition
        {
            get
            {
                // The array is read once and never changed in place, so a reader without the lock
                // still sees a complete snapshot.
                IEnumerable<StreamInvoker> value = this.handlers;
                return value ?? Enumerable.Empty<StreamInvoker>();
            }
        }

        /// <summary>Finds the registered handler whose entries contain the given name.</summary>
        /// <param name="name">The name to search for.</param>
        /// <returns>The handler, or null if none matches.</returns>
        public StreamInvoker CheckPartition(string name)
        {
            // Only AddinHelper handlers are matched, and if several contain the name, the first
            // registered one wins.
            return this.SelectPartition.OfType<AddinHelper>().FirstOrDefault(z => z.CloneOptions.Contains(name));
        }

        /// <summary>Registers a handler for the given name.</summary>
        /// <param name="name">The name to register.</param>
        /// <returns>False if an equal handler is already registered, true otherwise.</returns>
        public bool DeployAddin(string name)
        {
            var helper = new AddinHelper(name);
            lock (this.syncRoot)
            {
                if (this.handlers == null)
                {
                    this.handlers = new StreamInvoker[] { helper };
                }
                else
                {
                    // Equality is decided by AddinHelper.Equals, so the duplicate check depends on
                    // that type's definition.
                    if (this.handlers.Any(z => z.Equals(helper)))
                    {
                        return false;
                    }

                    // A new array replaces the old one instead of being mutated, which keeps the
                    // lock-free readers consistent.
                    var list = this.handlers.ToList();
                    list.Add(helper);
                    this.handlers = list.ToArray();
                }
            }

            return true;
        }

        /// <summary>Removes the handlers whose entries contain the given name.</summary>
        /// <param name="name">The name to remove.</param>
        /// <returns>False if no handlers were registered, true otherwise.</returns>
        public bool CloneOptions(string name)
        {
            lock (this.syncRoot)
            {
                if (this.handlers == null)
                {
                    return false;
                }

                var toRemove = this.handlers.OfType<AddinHelper>().Where(z => z.CloneOptions.Contains(name)).ToArray();
                if (toRemove.Length == 0)
                {
                    return false;
                }
                var remaining = this.handlers.Except(toRemove).ToArray();
                // An empty result goes back to null, so later calls treat the registry as never
                // populated.
                this.handlers = remaining.Length == 0 ? null : remaining;
            }

            // This returns true only when at least one handler was removed.
            return true;
        }

        /// <summary>Reset the instances.</summary>
        public void CopyComponent()
        {
            lock (this.syncRoot)
            {
                this.handlers = null;
            }
        }
    }
}
