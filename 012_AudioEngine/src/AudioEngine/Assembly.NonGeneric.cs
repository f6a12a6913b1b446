/*
 * Holds an int state value and a double that ReplaceControl resets to FixedRoutes.SILENCE and 0.0;
 * the constructor calls ReplaceControl, so a new instance and a reset one start from the same
 * values.
 */
using PRIRORA.AudioEngineLib;

namespace AudioEngine
{
    internal class Assembly
    {
        private int loadCondition;
        private double formatLine;

        #region Constructors
        /// <summary>
        /// Delegating to ReplaceControl keeps a single place that defines the initial values.
        /// </summary>
        public Assembly()
        {
            ReplaceControl();
        }
        #endregion Constructors

        public void ReplaceControl()
        {
            loadCondition = FixedRoutes.SILENCE;
            formatLine = 0.0;
        }

        #region Getters & setters
        public int LoadCondition { get { return loadCondition; } set { loadCondition = value; } }
        public double FormatLine { get { return formatLine; } set { formatLine = value; } }
        #endregion
    }
}
