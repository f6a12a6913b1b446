/*
 * Assigner function that carries the whole list of access levels between the configuration manager
 * and its displays. Its constructor subscribes to the manager's levels-loaded event, and each list
 * raised there is forwarded to displays. An input carrying a new list is handed to the manager
 * singleton, which replaces the levels, saves them and re-raises the event. The new list therefore
 * reaches displays through that same handler rather than directly.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes.AccessControlArgs;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.AccessControl.AssignerFunctions
{
    public class AccessControlLevelsFunction : AssignerFunction
    {
        protected static readonly SeverityTraceSource s_trace = new SeverityTraceSource(MethodBase.GetCurrentMethod().ReflectedType.Name);
        private static readonly string[] nextUri = {@"Levs", "Access Levels"};

        public AccessControlLevelsFunction(FunctionId functionId, AccessControlManager manager) :
            base(functionId, DisplayAs.DisplayAsUnknown, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.Red, true)
        {
            AddLegends(nextUri);
            // Subscribing during construction, which Initialise does before loading, lets the
            // first loaded list reach displays.
            manager.AccessControlConfigLevelsLoaded += AccessControlConfigLevelsLoaded;

        }
        private void AccessControlConfigLevelsLoaded(object sender, EventArgs e)
        {
            // Anything other than a level list is logged and dropped without sending to displays.
            var authLevelEventArgs = e as AccessControlLevelEventArgs;
            if (authLevelEventArgs == null)
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0, "Incorrect loaded arguments provided.");
                return;
            }

            SendToDisplays(authLevelEventArgs);
        }

        protected override void Input(ValueEventArgs e)
        {
            var accessLevelEventArgs = e as AccessControlLevelEventArgs;
            if (accessLevelEventArgs != null)
            {
                // No SendToDisplays here; the update comes back through
                // AccessControlConfigLevelsLoaded once the manager has saved and re-raised the
                // event.
                Singleton<AccessControlManager>.Instance.UpdateAccessControlConfiguration(accessLevelEventArgs.AccessControlLevels);
                return;
            }

            s_trace.TraceEvent(TraceEventType.Warning, 0, "Incorrect input arguments provided.");
        }
    }
}
