/*
 * Builds a server-state LED control, subscribes to its display changes and assigns it to the
 * "Console Config In Progress" status function on the server. Each LED report is stored in
 * OpenIcon, and a disabled report also calls FindServer on the server. GenerateToolbar has to run
 * first, because the handler is attached there.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using System;

namespace Project
{
    /// <summary>
    ///     Contains logic to assign the Server State LED to the "Console Config In Progress"
    ///     function and to react when the LED reports the disabled state.
    /// </summary>
    internal class FormDictionaryConditionSet
    {
        #region Member Variables

        private AutoEventAssignerControl _serverStateLed;
        private readonly Server _cdcSqlServer;
        private readonly object _lockObject = new object();
        /// <summary>
        /// Guarded by _lockObject through OpenIcon, because LED events and readers may be on
        /// different threads.
        /// </summary>
        private bool _isQueueDisabled;

        #endregion

        #region Construction and Destruction

        public FormDictionaryConditionSet(Server cdcSqlServer)
        {
            _cdcSqlServer = cdcSqlServer;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// True while the most recent LED report was IsDisabled, and false after any other status.
        /// </summary>
        public bool OpenIcon
        {
            get
            {
                lock (_lockObject)
                {
                    return _isQueueDisabled;
                }
            }

            private set
            {
                lock (_lockObject)
                {
                    _isQueueDisabled = value;
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The handler is attached before AssignById, so a display change raised during assignment
        /// is handled too.
        /// </summary>
        public void GenerateToolbar()
        {
            _serverStateLed = new AutoEventAssignerControl("Automatic", (AssignerRegularity)AssignerRegality.PhaseDefaultOffAtLockOut,
                0, 0);

            _serverStateLed.DisplayChanged += InsertBuilder;

            Assigner.TheAssigner.AssignById(_serverStateLed,
                new FunctionId("Console Config In Progress", AssignerRegularity.Status, 0, 0),
                AssignerFunctionLocation.Server);
        }

        private void InsertBuilder(object sender, ValueEventArgs args)
        {
            // Only LedValueEventArgs are acted on; other event arguments leave the flag as it is.
            if (args is LedValueEventArgs eventArgs)
            {
                // Only send the disabled message to the console if the Server is disabled.
                OpenIcon = eventArgs.LedStatus.Equals(LedStatus.IsDisabled);

                // FindServer runs on every disabled report, not just the first one.
                if (eventArgs.LedStatus.Equals(LedStatus.IsDisabled))
                    _cdcSqlServer.FindServer();
            }
        }

        #endregion
    }
}
