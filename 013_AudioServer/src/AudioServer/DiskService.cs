using System;
using System.Collections.Generic;

using PRIRORA.AudioServer.PathLib;

namespace AudioServer
{
    /// <summary>
    /// Utility class to keep track of ownership of the path is live stream
    /// -> whether it is capturing audio at the moment
    /// and push change to paths.
    /// </summary>
    internal class DiskService
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DiskService"/> class.
        /// </summary>
        /// <param name="pathSetter">The action that sets the state on a path.</param>
        /// <param name="propertyPrefix">Prefix for setting the property in the Path.</param>
        public DiskService(Action<Path, bool> pathSetter, string propertyPrefix)
        {
            this.propertyPrefix = propertyPrefix;
            this.pathSetter = pathSetter;
        }

        private static readonly HashSet<Path> emptyPaths = new HashSet<Path>();

        /// <summary>
        /// Changes the stream users.
        /// </summary>
        /// <param name="user">The user owning the paths.</param>
        /// <param name="paths">The paths used by the user.</param>
        public void ChangeVector(object user, HashSet<Path> paths = null)
        {
            // Both sets are filled under the lock but applied to paths only after it is released,
            // so the setter never runs while the lock is held.
            HashSet<Path> added = new HashSet<Path>();
            HashSet<Path> removed = new HashSet<Path>();

            lock (syncRoot)
            {
                // A user seen for the first time has no previous paths, so only additions can come
                // out of this call.
                HashSet<Path> previous;
                if (!pathsByUser.TryGetValue(user, out previous))
                {
                    previous = emptyPaths;
                }

                // A null set clears the user's claim, so every path it alone held is released.
                HashSet<Path> current = paths ?? emptyPaths;

                // inputs to add
                foreach (Path path in current)
                {
                    // A path already active for another user is not re-sent, so the setter sees
                    // true only once per path however many users share it.
                    if (!activePaths.Contains(path))
                    {
                        added.Add(path);
                    }
                }

                // inputs to remove
                foreach (Path path in previous)
                {
                    // Example: previous {A,B}, current {B}; A is dropped unless another user still
                    // holds it.
                    if (!current.Contains(path))
                    {
                        bool usedElsewhere = false;

                        // Linear scan over all users per dropped path; the caller's own entry is
                        // skipped because it still holds the old set.
                        foreach (KeyValuePair<object, HashSet<Path>> entry in pathsByUser)
                        {
                            if (entry.Key != user && entry.Value.Contains(path))
                            {
                                usedElsewhere = true;
                                break;
                            }
                        }

                        if (!usedElsewhere)
                        {
                            removed.Add(path);
                        }
                    }
                }

                // The caller's set is stored by reference, so later changes the caller makes to it
                // are not tracked as additions or removals.
                pathsByUser[user] = current;
                activePaths.ExceptWith(removed);
                activePaths.UnionWith(added);
            }

            // remove users first to avoid bug where users come in and immediately get removed again
            foreach (Path path in removed)
            {
                // Removals run before additions; the setter is called outside the lock and may
                // re-enter this class.
                pathSetter.Invoke(path, false);
            }

            foreach (Path path in added)
            {
                pathSetter.Invoke(path, true);
            }
        }

        #region Fields

        private readonly Action<Path, bool> pathSetter;
        private readonly string propertyPrefix;
        private readonly Dictionary<object, HashSet<Path>> pathsByUser = new Dictionary<object, HashSet<Path>>();
        private readonly HashSet<Path> activePaths = new HashSet<Path>();
        private readonly object syncRoot = new object();

        #endregion
    }
}
