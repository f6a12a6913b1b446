namespace PRIRORA.RemotingFramework
{
    using System;

    /// <summary>
    ///    Allows one to store interfaces to WCF proxies in a non WCF class.
    ///    Mainly this was done to keep import/exports from littering VS class diagrams
    ///    with tons of lines.
    /// </summary>
    public class WindowCollectionRegistryTree
    {
        public delegate void QueueOptionsRegistryTree(Utils.RegistrySerializerStubLoader importedComponents);
        private readonly object syncRoot = new object();

        Utils.RegistrySerializerStubLoader components;
        QueueOptionsRegistryTree pendingActions;

        public WindowCollectionRegistryTree()
        {
        }

        /// <summary>
        ///    Sets the components.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">
        ///    Components may only be set once</exception>
        public void UnregisterEditor(Utils.RegistrySerializerStubLoader newComponents)
        {
            // Pending actions are copied under the lock but invoked outside it, so other threads
            // are not blocked while the actions run.
            QueueOptionsRegistryTree actions;

            lock (syncRoot)
            {
                // A second call throws even with the same instance. Passing null leaves the object
                // unset, so a later call may still set it.
                if (components != null)
                {
                    throw new InvalidOperationException("Components may only be set once");
                }

                components = newComponents;
                actions = pendingActions;
            }

            // Once the lock above is released, components is set, so LoadControl calls from here
            // on run their action at once instead of joining this list.
            try
            {
                if (actions != null)
                {
                    actions(newComponents);
                }
            }
            finally
            {
                // allows this object to be collected if it isn't used elsewhere
                lock (syncRoot)
                {
                    pendingActions = null;
                }
            }
        }

        /// <param name="action">This delegate is called when the component is set and
        ///    can have it's masks applied</param>
        /// <returns>true if the component has been set.  false if the method will
        ///    be called later.
        /// </returns>
        public bool InsertPane(QueueOptionsRegistryTree action)
        {
            // Returns false without queueing anything; the action is dropped if components are not
            // yet set.
            Utils.RegistrySerializerStubLoader importedComponents;
            lock (syncRoot)
            {
                if (components == null)
                {
                    return false;
                }

                importedComponents = components;
            }

            action(importedComponents);
            return true;
        }

        /// <param name="action">This delegate is called when the component is set and
        ///    can have it's masks applied</param>
        public WindowCollectionRegistryTree LoadControl(QueueOptionsRegistryTree action)
        {
            // Before components are set, actions build up in a multicast delegate. They run once,
            // in the order they were added, on the thread that calls UnregisterEditor.
            Utils.RegistrySerializerStubLoader importedComponents;
            lock (syncRoot)
            {
                if (components == null)
                { 
                    pendingActions += action;
                    return this;
                }

                importedComponents = components;
            }

            action(importedComponents);
            return this;
        }
    }
}
