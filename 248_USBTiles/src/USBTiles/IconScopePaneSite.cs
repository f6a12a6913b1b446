/*
 * Adds a delayed refresh to the site base. Each accepted TestDockingPane call restarts a one-shot
 * 1000 ms timer, and when the timer fires, the cached prepare args are fed back through
 * GeneratePlugin. The timer callback and this class's GeneratePlugin share one private lock, so
 * those two paths run one at a time.
 */
#region

using System.Threading;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

#endregion

namespace USBTiles {
    public abstract class IconScopePaneSite : AssemblySitePaneSite {
        #region Variables
        private const int currentTimer = 1000;
        private readonly object firstGenerator;
        private Timer colorHandle;
        private bool handlerInitialized;
        #endregion

        protected IconScopePaneSite(string childHandler, AssignerRegularity sessionPosition,
                                   int idInstance, int userDataAvailable, ImageTreePaneSite containerInstance)
            : base(childHandler, sessionPosition, idInstance, userDataAvailable, containerInstance) {
            // The timer is created without a due time, so nothing fires until TestDockingPane
            // calls Change.
            colorHandle = new Timer(EnableContext);
            firstGenerator = new object();
            // Starts as true, so TestDockingPane ignores calls whose idInstance argument is false.
            ObserveRecentlyMovedState = true;
        }

        /// <summary>
        /// Disposes the timer so that its callback stops once the site is collected.
        /// </summary>
        ~IconScopePaneSite()
        {
            if (colorHandle != null)
            {
                colorHandle.Dispose();
                colorHandle = null;
            }
        }

        public bool ObserveRecentlyMovedState {
            get { return handlerInitialized; }
            set { handlerInitialized = value; }
        }

        /// <summary>
        /// Runs on a thread-pool thread. It calls GeneratePlugin virtually with the cached args
        /// while holding the lock, and Monitor locks are reentrant, so the base override can take
        /// the lock again.
        /// </summary>
        private void EnableContext(object childHandler) {
            lock (firstGenerator) {
                if (uriAvailable != null) {
                    GeneratePlugin(uriAvailable);
                }
            }
        }

        public override void GeneratePlugin(PrepareEventArgs childHandler) {
            lock (firstGenerator) {
                base.GeneratePlugin(childHandler);
            }
        }

        public override void TestDockingPane(ValueDisplayStringGenerator childHandler,
                                            RealValueEventArgs sessionPosition, bool idInstance)
        {
            // Skips the call when either argument is null, or when ObserveRecentlyMovedState is
            // set and idInstance is false.
            if ((ObserveRecentlyMovedState && !idInstance) ||
                (childHandler == null || sessionPosition == null)) return;
            base.TestDockingPane(childHandler, sessionPosition, true);
            // Each accepted call restarts the countdown, so a burst of updates gives one refresh
            // 1000 ms after the last one.
            colorHandle.Change(currentTimer, Timeout.Infinite); 
        }
    }
}
