/*
 * Carries one PSU reading for one DSP, made of the DSP's redundancy rank, the PSU's rank and an
 * on/off state. It also supplies an EventArgs wrapper so the reading can be raised as an event.
 */
using System;
using PRIRORA.NetworkTypes.Redundancy;

namespace PRIRORA.AudioEngineLib
{
    public class DspPsuStatus
    {        
        #region Private Fields
        private RedundancyRank mDspRedundancyRank;
        private RedundancyRank mPsuRedundancyRank;
        private bool mState;
        #endregion Private Fields

        #region Public Constructors
        /// <summary>
        /// The ranks can be set only here, while State can also be changed later through its public
        /// setter.
        /// </summary>
        public DspPsuStatus(RedundancyRank dspRedundencyRank, RedundancyRank psuRedundancyRank, bool state)
        {
            DspRedundencyRank = dspRedundencyRank;
            PsuRedundancyRank = psuRedundancyRank;
            State = state;
        }
        #endregion Public Constructors

        #region Public Properties
        public RedundancyRank DspRedundencyRank
        {
            get => mDspRedundancyRank;
            private set => mDspRedundancyRank = value;
        }
        
        public RedundancyRank PsuRedundancyRank
        {
            get => mPsuRedundancyRank;
            private set => mPsuRedundancyRank = value;
        }
        
        /// <summary>
        /// Because the event args hold a reference to this object, a subscriber that sets State
        /// changes it for every other holder.
        /// </summary>
        public bool State
        {
            get => mState;
            set => mState = value;
        }
        #endregion Public Properties
    }
    
    /// <summary>
    /// Only wraps a DspPsuStatus; the wrapped object cannot be replaced after construction.
    /// </summary>
    public class DspPsuStatusEventArgs : EventArgs
    {
        #region Private Fields
        private DspPsuStatus mDspPsuStatus;
        #endregion Private Fields

        #region Public Constructors
        public DspPsuStatusEventArgs(DspPsuStatus dspPsuStatus)
        {
            DspPsuStatus = dspPsuStatus;
        }
        #endregion Public Constructors

        #region Public Properties
        public DspPsuStatus DspPsuStatus
        {
            get => mDspPsuStatus;
            private set => mDspPsuStatus = value;
        }
        #endregion
    }
}
