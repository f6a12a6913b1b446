/*
 * Pushes one enabled/disabled flag to a target, expanded into one boolean per entry, and defers
 * the request while no target exists. DisposeDirectory applies the flag at once if SplitStore is
 * non-null and otherwise stores it in pendingState. The NavigateSolution override calls the base
 * first, then applies and clears any stored flag. Both paths hold the same lock, so a new request
 * and the deferred replay cannot interleave.
 */
#region Using Directives

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.Severity;
using System;
using System.Linq;

#endregion

namespace PRIRORA.IODevice
{
    #region BitmapLoaderRegistryTree
    public sealed class BitmapLoaderRegistryTree : ResourceResolverRegistryTree
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("RedundancyEnabledController", true);

        #region Attributes
        /// <summary>
        /// Null means nothing is waiting. A later deferred call overwrites an earlier one, so only
        /// the newest value is replayed.
        /// </summary>
        private bool? pendingState = null;
        private readonly object syncRoot = new object();
        #endregion
 
        #region Construction
        public BitmapLoaderRegistryTree() : base() {
        }
        #endregion

        #region Override(s) DeviceParameter
        protected override void NavigateSolution() {
            base.NavigateSolution();

            lock (syncRoot) {
                if (pendingState != null) {
                    ApplyState(pendingState.Value, SplitStore);

                    pendingState = default(bool?);
                }
            }
        }
        #endregion

        #region Public
        /// <summary>
        /// Returns true when the flag reached the target now, and false when it was only stored for
        /// the next NavigateSolution call.
        /// </summary>
        public bool DisposeDirectory(bool enabled) {
            lock (syncRoot) {
                var target = SplitStore;

                if (target == null) {
                    pendingState = enabled;

                    return false;
                }

                ApplyState(enabled, target);

                return true;
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Builds an array of DisconnectDialog elements, each equal to enabled. For example,
        /// DisconnectDialog = 3 with enabled = true gives {true, true, true}. A count of zero
        /// yields an empty array, and a negative count makes Enumerable.Range throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        private bool[] CreateStates(bool enabled) {
            return Enumerable.Range(0, DisconnectDialog).Select(
                delegate(int index) {
                    return (enabled);
                }
            ).ToArray();
        }

        private void ApplyState(bool enabled, NodeEventArgsRegistryTree target) {
            trace.TraceInformation("Set state to hardware - is redundancy enabled: {0}", enabled);
            target.ResolveDockingPane(CreateStates(enabled));
        }
        #endregion
    }
    #endregion
}
