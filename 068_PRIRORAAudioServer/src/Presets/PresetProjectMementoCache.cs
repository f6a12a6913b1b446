using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.Presets
{
    /// <summary>
    /// Subclasses supply the memento logic; this base serializes access under Lock and raises
    /// change events outside it.
    /// </summary>
    public abstract class PresetProjectMementoCache
    {
        protected object Lock { get; } = new object();

        /// <summary>
        ///     This event is called whenever the underlying app and preset engines change to a new state (e.g. undo queue changes
        ///     / preset store or recall).
        ///     It's one event in that subscribers to this don't need to differentiate between changed application state or preset
        ///     library state
        ///     Subscribe to propagate the changed dirty state at the place where the preset memento is owned and then used to get a
        ///     fresh memento to save to disk.
        /// </summary>
        public event EventHandler AppDataChanged;

        public event EventHandler<ProjectDataChangeEventArgs> ProjectDataChanged;

        // Memento - used for File/New and File/Load
        internal void ClearMemento()
        {
            lock (Lock)
            {
                DoClearMemento();
            }

            OnProjectDataChanged(DataChange.Clear);
        }

        /// <summary>
        /// On any failure, including a validation failure, the cache is cleared before rethrowing,
        /// so a failed load never leaves partial data, and no Load event is raised.
        /// </summary>
        internal void SetMemento(ProjectMemento memento)
        {
            lock (Lock)
            {
                try
                {
                    if (ValidateMemento(memento))
                        DoSetMemento(memento);
                    else
                        throw new InvalidOperationException(
                            $"SetMemento failed to validate memento of type {memento?.GetType()}");
                }
                catch
                {
                    DoClearMemento();
                    throw;
                }
            }

            // Raised after the lock is released so handlers can call back into the cache without
            // blocking on Lock.
            OnProjectDataChanged(DataChange.Load);
        }

        /// <summary>
        /// Validation also runs on the way out, so an invalid state is never handed to Save.
        /// </summary>
        internal ProjectMemento GetMemento()
        {
            lock (Lock)
            {
                var memento = DoGetMemento();
                if (ValidateMemento(memento))
                    return memento;
                throw new InvalidOperationException(
                    $"GetMemento failed to validate memento of type {memento?.GetType()}");
            }
        }

        protected void OnDataChanged()
        {
            AppDataChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnProjectDataChanged(DataChange changeType)
        {
            ProjectDataChanged?.Invoke(this, new ProjectDataChangeEventArgs(changeType));
        }

        protected abstract bool ValidateMemento(ProjectMemento memento);
        protected abstract void DoClearMemento();
        protected abstract void DoSetMemento(ProjectMemento memento);
        protected abstract ProjectMemento DoGetMemento();
    }
}
