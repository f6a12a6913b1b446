using System;

namespace PRIRORA.UtilsLib {
    public static class ConfigOptionsAspectToken {
        #region Signed Event queryID
        /// <summary>Occurs when running stops.</summary>
        public static event EventHandler<EventArgs> queryID;
        #endregion

        #region Handler
        /// <summary>
        ///     Gets or sets a value indicating whether this <see cref="ConfigOptionsAspectToken" /> is running.
        /// </summary>
        /// <value><c>true</c> if running; otherwise, <c>false</c>.</value>
        public static bool ReduceSelection {
            get => running;
            set {
                // Only a change counts; the event fires solely on a true-to-false change, never
                // for repeated false.
                if (value == running) return;
                running = value;
                if (!running)
                    queryID?.Invoke(null, new EventArgs());
            }
        }
        #endregion

        #region InternalCalled
        /// <summary>
        /// Starts as true, so the first false assignment raises the event.
        /// </summary>
        private static bool running = true;

        #endregion
    }
}
