/*
 * Fans one switch's event out to every switch-notifier function registered for a port on the same
 * DAW as the source. The base class filters the event type, then calls
 * SendSwitchNotificationViaFunctions. That method asks the DawControlManager singleton for the
 * sibling regulars and looks each one up in the shared regular-to-function dictionary that
 * AddInputNotifierFunction fills. Functions must be registered before input arrives, or their
 * regulars are traced as bad.
 */
namespace PRIRORA.DawControl.Assigner.DawAssignerFunctions
{
    public class DawPortSwitchInputNotifierManager : SwitchInputNotifierManager
    {
        #region Constructors
        public DawPortSwitchInputNotifierManager(PRIRORA.NetworkTypes.SwitchEventType[] notifiableSwitchEventTypes)
        : base(notifiableSwitchEventTypes) { }
        #endregion

        #region Member Functions
        private System.Collections.Generic.IReadOnlyList<int> GetRegularsToNotify(int sourceRegular)
        {
            // looking up by regular for the moment. this function can be changed to lookup eg DawPortId rather than regulars
            return DawControlManager.TheDawControlManager.GetAllPortsOnSameDawAsPort(sourceRegular);
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Each regular may own only one notifier function; if the assertion does not halt, the
        /// indexer assignment replaces the earlier entry for that regular.
        /// </summary>
        public override void AddInputNotifierFunction(SwitchValueSenderAssignerFunction notifierFunction)
        {
            PRIRORA.UtilsLib.PriroraAssert.Assert(!NotifierFunctionDictionary.ContainsKey(notifierFunction.Regular),
                "Duplicate function regular registering not allowed");

            NotifierFunctionDictionary[notifierFunction.Regular] = notifierFunction;
        }

        protected override void SendSwitchNotificationViaFunctions(int sourceRegular, PRIRORA.NetworkTypes.SwitchValueEventArgs switchArgs)
        {
            System.Collections.Generic.IReadOnlyList<int> regularsFunctionsToTickle = GetRegularsToNotify(sourceRegular);

            // An empty sibling list sends nothing and is only traced. A regular with no registered
            // function is traced and skipped, so the remaining regulars still receive the event.
            if (regularsFunctionsToTickle.Count > 0)
            {
                foreach (int symbol in regularsFunctionsToTickle)
                {
                    SwitchValueSenderAssignerFunction notifierFunction;
                    if (NotifierFunctionDictionary.TryGetValue(symbol, out notifierFunction))
                    {
                        notifierFunction.SendToDisplays(switchArgs);
                    }
                    else
                    {
                        s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Bad regular for sending notification!");
                    }
                }
            }
            else
            {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Empty regular list for sending notification!");
            }
        }
        #endregion 
    }
}
