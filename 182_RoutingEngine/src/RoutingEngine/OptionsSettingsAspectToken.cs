/*
 * Event arguments that carry a source leg number, a destination leg number and the original event
 * arguments they wrap; all three are set once in the constructor through private setters and
 * cannot change afterwards.
 */
using System;

namespace PRIRORA.RoutingEngine
{
    public class OptionsSettingsAspectToken<T0> : EventArgs where T0 : EventArgs
    {
        #region Fields

        private int sourceLeg;

        private int destLeg;

        /// <summary>
        /// Original arguments.
        /// </summary>
        private T0 activity;

        #endregion

        #region Construction/Destruction

        /// <summary>
        /// No argument is checked, so a null activity is stored as given.
        /// </summary>
        public OptionsSettingsAspectToken(int sourceLeg, int destLeg, T0 activity)
        {
            Activity = activity;
            DestLeg = destLeg;
            SourceLeg = sourceLeg;
        }

        #endregion

            #region Accessors/Mutators
        
        public int SourceLeg
        {
            get { return sourceLeg; }
            private set { sourceLeg = value; }
        }

        public int DestLeg
        {
            get { return destLeg; }
            private set { destLeg = value; }
        }

        public T0 Activity
        {
            get { return activity; }
            private set { activity = value; }
        }

        #endregion
    }

}
