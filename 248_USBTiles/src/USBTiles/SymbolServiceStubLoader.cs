/*
 * Adds two update filters to the package connector, both applied under one lock. The surface id
 * arrives by callback from NetworkConnectionManager, and package updates touched by this surface
 * are dropped. After each value update, package updates are also held back until a one-shot timer
 * fires. The timer callback clears the hold and replays the stored package value, unless the last
 * update came from this surface. Until the surface id arrives, only the value-update hold applies.
 */
using System;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkTypes;

namespace USBTiles
{
    public abstract class SymbolServiceStubLoader : PackageSettingsStubLoader
    {
        /// <summary>
        /// Hold time in milliseconds after a value update before package updates flow again.
        /// </summary>
        private const int versionInitialized = 1000;

        private readonly object queryInstance;
        private System.Threading.Timer outputInitialized;
        private bool outputToken;
        /// <summary>
        /// outputToken: the last package update was touched by this surface. managerToken: a value
        /// update started the hold and the timer has not fired yet.
        /// </summary>
        private bool managerToken;

        /// <summary>
        /// The id of this surface.
        /// </summary>
        private SurfaceId? categoryLength;
        private bool syncObjectSet;

        protected SymbolServiceStubLoader(string urlList, AssignerRegularity cancelInitialized, int parentVersion, int childUrl, AddinTokenStubLoader userDataID)
            : base(urlList, cancelInitialized, parentVersion, childUrl, userDataID)
        {
            // The callback runs asynchronously and may never run, so categoryLength may stay null.
            NetworkConnectionManager.Instance.GetSurfaceIdCallbackAlways(ClearToolbox, null);

            // The timer is created without a due time, so it stays idle until SplitAddin calls
            // Change.
            outputInitialized = new System.Threading.Timer(CopyActivator);
            queryInstance = new object();
            ObserveRecentlyMovedState = true;
        }

        /// <summary>
        /// Finalizer that disposes the timer if it still exists.
        /// </summary>
        ~SymbolServiceStubLoader()
        {
            if (outputInitialized != null)
            {
                outputInitialized.Dispose();
                outputInitialized = null;
            }
        }

        private void ClearToolbox(object urlList, SurfaceId? cancelInitialized)
        {
            categoryLength = cancelInitialized;
        }

        public bool ObserveRecentlyMovedState
        {
            get
            {
                return syncObjectSet;
            }
            set
            {
                syncObjectSet = value;
            }
        }


        /// <summary>
        /// Sets the text to show.
        /// </summary>
        /// <param name="urlList">Ignored.</param>
        private void CopyActivator(object urlList)
        {
            // The hold is cleared before taking the lock, so a package update arriving now is no
            // longer blocked by managerToken.
            managerToken = false;
            bool matchReleased = false;
            object tempVariable = null;
            try
            {
                // The two-argument Monitor.Enter sets matchReleased only once the lock is held, so
                // the finally block releases the lock only if it was taken.
                System.Threading.Monitor.Enter(tempVariable = queryInstance, ref matchReleased);
                // The replay goes through the virtual PublishClient, so subclass overrides handle
                // the replayed value.
                if (!outputToken && uriID != null)
                {
                    PublishClient(uriID);
                }
            }
            finally
            {
                if (matchReleased)
                {
                    System.Threading.Monitor.Exit(tempVariable);
                }
            }
        }


        #region - state values -
        public override void PublishClient(PrepareEventArgs urlList)
        {
            var touchedBySurfaces = urlList.TouchedBy;

            // The surface id is narrowed to short to match the TouchedBy elements; a null id or
            // null list counts as not touched.
            bool thisUpdated = categoryLength.HasValue && touchedBySurfaces != null &&
                               touchedBySurfaces.Contains((short)categoryLength.Value);

            // Recorded even when the update is then dropped, because the timer callback reads it
            // to decide whether to replay.
            outputToken = thisUpdated;

            object tempVariable = null;
            bool matchReleased;
            // Updates touched by this surface, or arriving during the hold, are dropped without
            // being stored, so uriID keeps the last value that passed.
            if (!outputToken && !managerToken)
            {
                matchReleased = false;
                try
                {
                    System.Threading.Monitor.Enter(tempVariable = queryInstance, ref matchReleased);
                    base.PublishClient(urlList);

                }
                finally
                {
                    if (matchReleased)
                    {
                        System.Threading.Monitor.Exit(tempVariable);
                    }
                }
            }
        }

        public override void SplitAddin(ValueDisplayStringGenerator urlList, RealValueEventArgs cancelInitialized, RealPrepareEventArgs parentVersion, bool childUrl)
        {
            // When ObserveRecentlyMovedState is set, only calls with childUrl true are drawn.
            if (ObserveRecentlyMovedState && !childUrl)
            {
                return;
            }

            if (urlList == null || cancelInitialized == null)
            {
                return;
            }

            // The base class is always passed true for the last argument.
            base.SplitAddin(urlList, cancelInitialized, parentVersion, true);

            // Each value update restarts the 1000 ms hold; -1 makes the timer fire once instead of
            // repeating.
            managerToken = true;
            outputInitialized.Change(versionInitialized, -1);
        }
        #endregion
    }
}
