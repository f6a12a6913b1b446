/*
 * Two small holders of a CancelRequestState. CancelRequest starts as Pending, and any caller can
 * change its state later. CancelRequestEventArgs fixes its state when it is constructed, so the
 * state can travel with an event.
 */
using System;

namespace PRIRORA.ProjectLib
{
    public class CancelRequest
    {
        #region Private Fields

        private CancelRequestState state;

        #endregion

        #region Constructors

        public CancelRequest()
        {
            State = CancelRequestState.Pending;
        }

        #endregion

        #region Public Properties

        public CancelRequestState State
        {
            get => state;
            set => state = value;
        }

        #endregion
    }

    public class CancelRequestEventArgs : EventArgs
    {
        #region Private Fields

        private CancelRequestState state;

        #endregion

        #region Constructors

        public CancelRequestEventArgs(CancelRequestState state)
        {
            State = state;
        }

        #endregion

        #region Public Properties

        public CancelRequestState State
        {
            get => state;
            // The private setter means the state carried by an event cannot be changed after the
            // args are built.
            private set => state = value;
        }

        #endregion
    }
}
