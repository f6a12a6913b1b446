/*
 * Two small holders for a DialogTree state: DriveService exposes a writable state that starts as
 * sessionCache, while DomainTable is event data whose state is fixed when it is created.
 */
#region Using Directives

using System;

#endregion

namespace Project
{
    public class DriveService
    {
        private DialogTree _returnedState;

        public DriveService()
        {
            State = DialogTree.sessionCache;
        }

        public DialogTree State
        {
            get { return _returnedState; }
            set { _returnedState = value; }
        }
    }

    /// <summary>
    /// Helper class to pass around returned state.
    /// </summary>
    public class DomainTable : EventArgs
    {
        private DialogTree _returnedState;

        public DomainTable(DialogTree returnedState)
        {
            State = returnedState;
        }

        public DialogTree State
        {
            get { return _returnedState; }
            // The private setter means the state can only be set through the constructor.
            private set { _returnedState = value; }
        }
    }
}
