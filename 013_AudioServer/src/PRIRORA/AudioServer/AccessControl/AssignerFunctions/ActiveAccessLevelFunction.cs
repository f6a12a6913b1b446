/*
 * Assigner functions that show and set the active access level of a single FPP. The abstract base
 * adds legends and subscribes to the manager singleton's mappings-loaded event, so constructing
 * one requires that singleton. The local subclass stores each input through the manager, which
 * saves it to file, then echoes the input to displays. On load it forwards only the event whose
 * regularity and index match its own.
 */
using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.AccessControlArgs;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.AccessControl.AssignerFunctions
{
    public abstract class ActiveAccessLevelFunction : DisableableAssignerFunction
    {
        /// <summary>
        /// Static in the base, so one trace source under this fixed name is shared by every
        /// subclass.
        /// </summary>
        protected static readonly SeverityTraceSource s_trace = new SeverityTraceSource("CurrentAccessLevelFunction");

        protected ActiveAccessLevelFunction(FunctionId functionId, string[] legends) :
            base(functionId, DisplayAs.DisplayAsUnknown, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.Red)
        {
            AddLegends(legends);

            // Subclasses need not subscribe themselves; they only override the handler declared
            // below.
            Singleton<AccessControlManager>.Instance.AccessControlConfigMappingsLoaded += AccessControlConfigMappingsLoaded;
        }

        protected abstract void AccessControlConfigMappingsLoaded(object sender, EventArgs e);
    }
    
    public class LocalFppActiveAccessLevelFunction : ActiveAccessLevelFunction
    {

        public LocalFppActiveAccessLevelFunction(FunctionId functionId) : 
            base(functionId, nextUri)
        {
        }

        /// <summary>
        /// Static, so it is initialised before any constructor passes it to the base, even though
        /// it is declared after the constructor.
        /// </summary>
        private static readonly string[] nextUri = new[] {@"LAcl", "Local Active Level"};
        protected override void Input(ValueEventArgs e)
        {
            var Evt = e as ActiveAccessControlLevelEventArgs;
            if (Evt == null)
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0, "Incorrect input arguments provided.");                    
                return;
            }

            s_trace.TraceEvent(TraceEventType.Information, 0, string.Format("Input For Local {0}, {1}, {2}, New Level:",Name,Regular,Regularity));
            s_trace.TraceEvent(TraceEventType.Information, 0, string.Format("{0}", Evt.ActiveAccessControlLevel.Id));

            s_trace.TraceEvent(TraceEventType.Information, 0, "Storing value");
            // SetAccessLevelOfFpp asserts that Regular is in the local range, then saves the whole
            // configuration. Displays are updated only after that call returns.
            Singleton<AccessControlManager>.Instance.SetAccessLevelOfFpp(Regular, Evt.ActiveAccessControlLevel.Id);

            s_trace.TraceEvent(TraceEventType.Information, 0, "Input Sending to displays");
            SendToDisplays(Evt);                    
        }

        protected override void AccessControlConfigMappingsLoaded(object sender, EventArgs eventArgs)
        {
            var accessControlLevelEventArgs = eventArgs as ActiveAccessControlLevelLoadedEventArgs;
            if(accessControlLevelEventArgs == null)
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0, "Incorrect loaded arguments provided.");
                return;
            }

            // Both the regularity and the index must match. For example, a remote event for index
            // 2 is ignored by local function 2.
            if (accessControlLevelEventArgs.Regularity != this.Regularity || accessControlLevelEventArgs.AccessControlLevelEventArgs.FppIndex != this.Regular)
            {
                // not for this function
                return;
            }

            s_trace.TraceEvent(TraceEventType.Information, 0, string.Format("Config Loaded For Local {0}, {1}, {2}, Current Level:", Name, Regular, Regularity));
            s_trace.TraceEvent(TraceEventType.Information, 0, string.Format("Config Loaded Sending to Local displays: {0}", accessControlLevelEventArgs.AccessControlLevelEventArgs.ActiveAccessControlLevel));
            SendToDisplays(accessControlLevelEventArgs.AccessControlLevelEventArgs);
        }
    }
}
