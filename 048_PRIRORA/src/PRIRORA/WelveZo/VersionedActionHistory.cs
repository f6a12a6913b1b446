using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRIRORA.WelveZo.Annotations;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo
{
    /// <summary>
    /// Represents the history of actions performed against an item that supports versioning
    /// </summary>
    public sealed class VersionedActionHistory : IDisposable
    {
        /// <summary>
        /// Initialize a new instance of the <see cref="VersionedActionHistory"/> class
        /// </summary>
        /// <param name="versionedActions">Enumeration of actions to build from</param>
        /// <exception cref="ArgumentNullException"><paramref name="versionedActions"/> is <c>null</c></exception>
        /// <exception cref="ArgumentException"><paramref name="versionedActions"/> indicates invalid action sequence</exception>
        public VersionedActionHistory(IEnumerable<ISpecifiesVersionedAction> versionedActions)
        {
            // The assertion is the only null guard here; the documented ArgumentNullException is
            // never thrown by this constructor.
            PriroraAssert.Assert(versionedActions != null);

            // The sequence is materialised once because both the addition and deprecation searches
            // enumerate it, and a lazy source would otherwise be walked twice.
            var versionedActionsArray = versionedActions.ToArray();

            // Without an addition marker nothing can be resolved, so a history holding only
            // deprecation markers is treated as empty too.
            AdditionAction = FindAdditionAction(versionedActionsArray);
            if (AdditionAction == null)
            {
                IsEmpty = true;
                return;
            }

            DeprecationAction = FindDeprecationAction(versionedActionsArray);
            if (DeprecationAction != null)
            {
                // Deprecation must be strictly later than addition, so an item deprecated in its
                // own release version is rejected rather than given a zero-width lifetime.
                if (DeprecationAction.Version.CompareTo(AdditionAction.Version) <= 0)
                    throw new ArgumentException(
                        "Provided actions indicate that deprecation occurred before or at the same time as addition",
                        "versionedActions");
            }
        }

        private static ISpecifiesVersionedAction FindAdditionAction(ISpecifiesVersionedAction[] versionedActionsArray)
        {
            PriroraAssert.Assert(versionedActionsArray != null);

            if (versionedActionsArray.Length == 0)
                return null;

            // The latest addition wins, so a nested item marked as added after its enclosing type
            // uses its own later version. Example: additions at 1.0 and 2.0 give 2.0.
            return versionedActionsArray.Where(aa => aa.Action == VersionedAction.Add)
                .OrderByDescending(aa => aa.Version)
                .FirstOrDefault();
        }

        private static ISpecifiesVersionedAction FindDeprecationAction(ISpecifiesVersionedAction[] versionedActionsArray)
        {
            PriroraAssert.Assert(versionedActionsArray != null);

            // The earliest deprecation wins, so an enclosing type deprecated at 3.0 hides a member
            // deprecated at 4.0.
            return versionedActionsArray.Where(aa => aa.Action == VersionedAction.Deprecate)
                .OrderBy(aa => aa.Version)
                .FirstOrDefault();
        }

        /// <summary>
        /// Indicates that history is empty and we can't resolve the version
        /// </summary>
        public bool IsEmpty { get; private set; }

        /// <summary>
        /// The action associated with the addition of an item
        /// </summary>
        public ISpecifiesVersionedAction AdditionAction { get; private set; }

        /// <summary>
        /// The action associated with the depreciation of an item
        /// </summary>
        public ISpecifiesVersionedAction DeprecationAction { get; private set; }

        /// <summary>
        /// Resolves whether the item is present in the specified (<paramref name="version"/>.
        /// </summary>
        /// <param name="version">Version to check for</param>
        /// <returns><c>true</c> if available, <c>false</c> if not available, <c>null</c> if unable to determine</returns>
        public bool? ResolveVersion(Version version)
        {
            // If we have no data, we return null
            if (IsEmpty)
                return null;

            // If the version of the added attr is greater than the version we're checking, return false
            if (AdditionAction.Version.CompareTo(version) > 0)
                return false;

            // If there isn't a deprecated attr, return true (we know that the version of the added attr 
            // is equal or less than the version we're checking because of the initial check above).
            if (DeprecationAction == null)
                return true;

            // Otherwise, if the version of the deprecated attr is still greater than the specified 
            // version, we know that we're within bounds (and so return true), otherwise return false.
            return (DeprecationAction.Version.CompareTo(version) > 0);
        }

        /// <summary>
        /// Represents the history as a string, for debugging purposes.
        /// </summary>
        /// <returns>String representation of history</returns>
        public override string ToString()
        {
            // An empty history has no addition action, so the null checks below only guard against
            // use after disposal.
            if (IsEmpty)
                return "None";

            var sb = new StringBuilder();

            if (AdditionAction != null)
                sb.Append(AdditionAction);

            if (DeprecationAction != null)
                sb.Append(", ").Append(DeprecationAction);

            return sb.ToString();
        }

        /// <summary>
        /// Dispose managed resources associated with this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Disposal only drops the two action references; calling it twice is harmless.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                AdditionAction = null;
                DeprecationAction = null;
            }
        }
    }
}
