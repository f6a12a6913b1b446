/*
 * Extends ServerScope with a multiplier, queryHeader, applied to the value the base computes in
 * ConnectActivity. CheckProject resets the multiplier to 1 before running the base reset. Setting
 * CloseNetwork stores a new factor and calls ShowAspect under the lock on filterInitialized.
 * Example: a base result of 0.5 with a factor of 2 gives 1.0.
 */
namespace AudioEngine
{
    public abstract class PathDesigner : ServerScope
    {
        #region Constructors
        /// <summary>
        /// Forwards all thirteen arguments to ServerScope unchanged, in the same order.
        /// </summary>
        protected PathDesigner(
            ComponentSerializer nextPropStore,
            int syncObjectCache,
            int activeManager,
            int wrapperDisposed,
            int firstName,
            int filterInitialized,
            int timerInstance,
            int firstKeywords,
            int outputLength,
            int handlerDisposed,
            int lastUri,
            int idHandle,
            string nextLock)
            : base(
            nextPropStore,
            syncObjectCache,
            activeManager,
            wrapperDisposed,
            firstName,
            filterInitialized,
            timerInstance,
            firstKeywords,
            outputLength,
            handlerDisposed,
            lastUri,
            idHandle,
            nextLock)
        { }
        #endregion

        #region 0xC0
        /// <summary>
        /// Scaling factor for ConnectActivity; 1 leaves the base result unchanged.
        /// </summary>
        private double queryHeader;

        override public void CheckProject()
        {
            queryHeader = 1;
            base.CheckProject();
        }
        #endregion

        #region Update
        public double CloseNetwork
        {
            set
            {
                // Stores the factor and calls ShowAspect under the shared lock.
                lock (filterInitialized) { queryHeader = value; ShowAspect(); }
            }
        }
        #endregion

        #region Simulation

        protected override double ConnectActivity()
        {
            // A factor of 0 makes the result 0 whatever the base returns.
            return base.ConnectActivity() * queryHeader;
        }
        #endregion

    }
}
