/*
 * Keeps a fixed-size, lock-guarded array of per-slot holders (T1), each wrapping an action (T0)
 * and its settings (T2). Exit builds a holder through the derived AttachContext on a slot's first
 * settings, or removes and rebuilds it when the current holder rejects the settings, then applies
 * them. UncheckAddin and IncreasePane raise idInstance before disconnecting, disposing and
 * clearing holders. Dispose empties every slot and then drops all event subscribers.
 */
namespace IOActionManagement {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.TalbeVik;
    using PRIRORA.NetworkTypes.OutputActionLib;
    using Utils;

    public abstract class ServerCollection<T0, T1, T2> : IDisposable
        where T0 : ActionBase<T2>
        where T1 : ConnectionCollection<T0, T2>
        where T2 : class {
        /// <summary>
        /// Indexed by action index; a null entry means no holder. The array itself is the lock
        /// object for every access.
        /// </summary>
        private readonly T1[] actions;

        protected ServerCollection(int actionCount) {
            actions = new T1[actionCount];
        }

        public int DisableNode => actions.Length;

        public T2[] ChangeMethod {
            get {
                lock (actions) {
                    return actions
                        .RebuildNode()
                        .Select(g => g.AttachContext)
                        .RebuildNode()
                        .Select(d => d.Settings)
                        .ToArray();
                }
            }
        }

        /// <summary>
        /// Yields one entry per slot, with default for an empty slot or a holder without an action,
        /// so list positions match action indexes.
        /// </summary>
        public List<T2> FindDockingPane {
            get {
                var pane = new List<T2>();

                lock (actions) {
                    foreach (var act in actions) {
                        if (act == null) {
                            pane.Add(default);
                            continue;
                        }

                        var serverInstance = act.AttachContext;

                        pane.Add(serverInstance != null ? serverInstance.Settings : default);
                    }
                }

                return pane;
            }
        }

        internal T1 CleanTextFile(int actionIndex) {
            if (actionIndex >= actions.Length) {
                throw new ArgumentOutOfRangeException(nameof(actionIndex));
            }

            lock (actions) {
                var action = actions[actionIndex];

                return action;
            }
        }

        /// <summary>
        /// Null when the slot is empty or its holder has no action.
        /// </summary>
        public T0 UnregisterProcess(int actionIndex) => CleanTextFile(actionIndex)?.AttachContext;

        public void Exit(int actionIndex, T2 settings) {
            if (actionIndex >= actions.Length) {
                throw new ArgumentOutOfRangeException(nameof(actionIndex));
            }

            // Stays true only when a holder is created or replaced, so sessionPosition fires for
            // those and not for plain settings updates.
            var trigger = true;

            lock (actions) {
                var action = actions[actionIndex];

                if (action == null) {
                    actions[actionIndex] = action = AttachContext(actionIndex, settings);
                } else if (!action.DisableNode(settings)) {
                    // Raises idInstance and disposes the old holder before the replacement is
                    // stored; C# locks are reentrant, so the nested lock on actions does not
                    // block.
                    UncheckAddin(actionIndex);

                    actions[actionIndex] = action = AttachContext(actionIndex, settings);
                } else {
                    trigger = false;
                }

                // A null from AttachContext leaves the slot null, even when an old holder was just
                // removed.
                if (action == null) {
                    throw new NotSupportedException("Indicated type of action is not supported.");
                }

                action.CloseConfig(settings);
            }

            // Raised after the lock is released, so handlers run without holding it.
            if (trigger) {
                ExtractToolbar(new ContextInfo(actionIndex));
            }

        }

        public void UncheckAddin(int actionIndex) {
            if (actionIndex >= actions.Length) {
                throw new ArgumentOutOfRangeException(nameof(actionIndex));
            }

            lock (actions) {
                OrderTreeNode(new ContextInfo(actionIndex));
                DisconnectBookmark(actionIndex);
            }
        }

        public void IncreasePane() {
            lock (actions) {
                // Indexes of occupied slots are copied out before any slot is cleared.
                var ourActions = actions
                    .Select((a, i) => new { Action = a, Index = i })
                    .Where(it => it.Action != null)
                    .Select(it => it.Index)
                    .ToArray();

                foreach (var index in ourActions) {
                    OrderTreeNode(new ContextInfo(index));
                    DisconnectBookmark(index);
                }
            }
        }

        /// <summary>
        /// This method exists only to disconnect a client.
        /// </summary>
        /// <param name="actionIndex">Index of the action.</param>
        void DisconnectBookmark(int actionIndex) {
            // Only called with the lock held by UncheckAddin or IncreasePane; an empty slot is
            // left as it is.
            var client = actions[actionIndex];

            if (client == null) return;

            client.ChangeMethod();
            client.Dispose();

            actions[actionIndex] = default;
        }

        public event EventHandler<ContextInfo> sessionPosition;

        void ExtractToolbar(ContextInfo info) => sessionPosition?.Invoke(this, info);

        public event EventHandler<ContextInfo> idInstance;

        void OrderTreeNode(ContextInfo info) => idInstance?.Invoke(this, info);

        /// <summary>
        /// The finalizer passes false, so it touches neither holders nor events.
        /// </summary>
        ~ServerCollection() => CloseConfig(false);

        public void Dispose() {
            CloseConfig(true);

            GC.SuppressFinalize(this);
        }

        protected abstract T1 AttachContext(int actionIndex, T2 settings);

        protected virtual void CloseConfig(bool disposing) {
            if (!disposing) return;

            // Slots are disconnected before the events are cleared, so subscribers still get
            // idInstance for each occupied slot.
            IncreasePane();

            sessionPosition = null;
            idInstance = null;
        }
    }
}
