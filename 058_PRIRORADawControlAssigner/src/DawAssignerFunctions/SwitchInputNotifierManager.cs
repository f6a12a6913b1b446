/*
 * Base for managers that relay a switch's input to other, output-only notifier functions.
 * NotifyOfNewInput is the entry point: it accepts only switch events, keeps those whose type is in
 * the configured list, and passes them with the source regular to the subclass's
 * SendSwitchNotificationViaFunctions. Subclasses register functions through
 * AddInputNotifierFunction into the shared regular-to-function dictionary and read from it when
 * relaying.
 */
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.DawControl.Assigner.DawAssignerFunctions
{
    public abstract class SwitchInputNotifierManager
    {
        #region Construction
        protected SwitchInputNotifierManager(PRIRORA.NetworkTypes.SwitchEventType[] notifiableSwitchEventTypes)
        {
            // A null array lets every switch event type through, while an empty array lets none
            // through.
            m_notifiableSwitchEventTypes = notifiableSwitchEventTypes;
        }
        #endregion

        #region Public Methods
        public abstract void AddInputNotifierFunction(SwitchValueSenderAssignerFunction notifierFunction);
        #endregion

        #region Protected Methods
        protected abstract void SendSwitchNotificationViaFunctions(int sourceRegular, SwitchValueEventArgs switchArgs);
        #endregion

        #region Protected Properties
        /// <summary>
        /// One trace source is shared by every manager instance and subclass.
        /// </summary>
        protected static readonly SeverityTraceSource s_trace = new SeverityTraceSource("SwitchInputNotifierManager", SourceLevels.Warning);
        protected Dictionary<int, SwitchValueSenderAssignerFunction> NotifierFunctionDictionary { get { return m_notifierFunctionDictionary; } }
        #endregion

        #region Typically Shared Input and Notifying Functionality
        internal void NotifyOfNewInput(int sourceRegular, ValueEventArgs e)
        {
            SwitchValueEventArgs switchArgs = e as SwitchValueEventArgs;

            if (switchArgs != null)
            {
                // Contains here is the LINQ search, a linear scan of the array for each event.
                if (m_notifiableSwitchEventTypes == null || m_notifiableSwitchEventTypes.Contains(switchArgs.SwitchValue))
                {
                    SendSwitchNotificationViaFunctions(sourceRegular, switchArgs);
                }
            }
            else
            {
                // Non-switch arguments are traced and not relayed.
                s_trace.TraceEvent(TraceEventType.Error, 0, "NotifyOfNewInput cannot use a non-SwitchValueEventArgs type.");
            }
        }
        #endregion
        
        #region Variables
        private readonly SwitchEventType[] m_notifiableSwitchEventTypes;
        private readonly Dictionary<int, SwitchValueSenderAssignerFunction> m_notifierFunctionDictionary = new Dictionary<int,SwitchValueSenderAssignerFunction>();
        #endregion

    }
}
