using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.Assigner.Versioning
{
    /// <summary>
    /// Keeps the versions that the components of a console report, and tells its listeners when
    /// they change. A derived cache fills the table of an <see cref="Updater"/> from what it holds.
    /// </summary>
    public abstract class VersionDataCache
    {
        /// <summary>
        /// Raised when the cached version data has changed and the table must be rebuilt.
        /// </summary>
        public event EventHandler DataChanged;

        /// <summary>
        /// Adds a row to the table for each version the cache holds.
        /// </summary>
        /// <param name="dataTable">The table to fill.</param>
        public abstract void AddToTable(VersionDataTable dataTable);

        /// <summary>
        /// Raises <see cref="DataChanged"/>.
        /// </summary>
        protected void OnDataChanged()
        {
            DataChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// True when both lists hold equal versions, in any order; a list not yet reported (null)
        /// equals only another null.
        /// </summary>
        public static bool CollectionsAreEquivalent(List<VersionData> first, List<VersionData> second)
        {
            if (first == null || second == null)
            {
                return first == second;
            }

            var unmatched = new List<VersionData>(second);
            foreach (VersionData versionData in first)
            {
                if (!unmatched.Remove(versionData))
                {
                    return false;
                }
            }

            return unmatched.Count == 0;
        }
    }
}
