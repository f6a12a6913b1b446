/*
 * Carries one switch selection to a handler: the function selected, the switch event that caused
 * it, and a Cancel flag the handler may set to stop the caller's own follow-up work.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.ConnectivityDiscoveryLib
{
    public class DomainOptions : EventArgs
    {
        #region Instance Variables

        private EventSwitchAssignerFunction switchFunction;
        private SwitchValueEventArgs switchValueArgs;
        /// <summary>
        /// The handler sets this, and ReferenceInvoker reads it after the handler returns to decide
        /// whether to change any LEDs.
        /// </summary>
        private bool cancel;

        #endregion

        #region Constructor

        public DomainOptions(EventSwitchAssignerFunction queryID, SwitchValueEventArgs activeFont)
        {
            this.SwitchFunction = queryID;
            this.SwitchValueArgs = activeFont;
        }

        #endregion

        #region Public Properties

        public EventSwitchAssignerFunction SwitchFunction
        {
            get { return this.switchFunction; }
            private set { this.switchFunction = value; }
        }

        public SwitchValueEventArgs SwitchValueArgs
        {
            get { return this.switchValueArgs; }
            private set { this.switchValueArgs = value; }
        }

        public bool Cancel
        {
            get { return this.cancel; }
            set { this.cancel = value; }
        }
        #endregion
    }
}
