/*
 * Follows whether console configuration is in progress, using an automatic LED-type value assigned
 * from project settings, and asks the server to add a template when the LED turns on. Initialize
 * must run before any change can arrive. IsInProgress can be read from any thread through the
 * lock.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using AT = PRIRORA.NetworkTypes.AssignerRegularity;

namespace Project
{
    /// <summary>
    ///     A helper class to track Console state (in progress?).
    /// </summary>
    internal class ConsoleConfigState
    {
        /// <summary>
        /// Null until Initialize runs.
        /// </summary>
        private AutoEventAssignerControl m_consoleConfigInProgressValue;
        private readonly Server m_server;
        private bool m_inProgress;
        private readonly object m_lock = new object();

        public ConsoleConfigState(Server server)
        {
            m_server = server;
        }

        public bool IsInProgress
        {
            get
            {
                lock (m_lock)
                {
                    return m_inProgress;
                }
            }
            private set
            {
                lock (m_lock)
                {
                    m_inProgress = value;
                }
            }
        }

        public void Initialize()
        {
            m_consoleConfigInProgressValue = new AutoEventAssignerControl("Automatic", AT.ReadWrite,
                FunctionType.IdFunction, 0);
            // Subscribed before AssignById, so changes raised once assigned reach
            // ConsoleConfiguration.
            m_consoleConfigInProgressValue.DisplayChanged += ConsoleConfiguration;
            Assigner.TheAssigner.AssignById(m_consoleConfigInProgressValue,
                new NetworkFunctionId("Console Config In Progress", AT.Automatic, FunctionType.IdFunction, 0,
                    AssignerFunctionLocation.ProjectSettings));
        }

        private void ConsoleConfiguration(object sender, ValueEventArgs e)
        {
            // Values that are not LED values are ignored, leaving the state unchanged.
            if (e is LedValueEventArgs led)
            {
                IsInProgress = led.LedStatus.Equals(LedStatus.LedOn);
                // AddTemplate runs on every LedOn notification, including repeated ones; LedOff
                // only clears the flag.
                if (led.LedStatus.Equals(LedStatus.LedOn))
                    m_server.AddTemplate();
            }
        }
    }
}
