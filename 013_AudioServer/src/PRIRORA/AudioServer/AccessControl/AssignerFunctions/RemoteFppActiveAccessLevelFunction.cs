/*
 * Handles the active access level of a remote FPP. On input, it stores the new level with the
 * AccessControlManager singleton under this function's Regular index and then forwards the
 * arguments to displays. When access-control mappings finish loading, it forwards the loaded level
 * only if the event matches both this function's Regularity and its Regular index. Both handlers
 * log a warning and ignore arguments of the wrong type. The base class receives the function id
 * plus a two-entry name array.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.AccessControlArgs;
using PRIRORA.UtilsLib;
using System;
using System.Diagnostics;

namespace PRIRORA.AudioServer.AccessControl.AssignerFunctions
{
    public class RemoteFppActiveAccessLevelFunction : ActiveAccessLevelFunction
    { 
        public RemoteFppActiveAccessLevelFunction(FunctionId functionId) : base(functionId, _nextUri)
        {
        }

        /// <summary>
        /// Read in the base constructor call; static initializers run before any instance
        /// constructor, so it is set even though declared after the constructor.
        /// </summary>
        private static readonly string[] _nextUri = { "RAcl", "Remote Active Level" };

        protected override void Input(ValueEventArgs e)
        {
            // Any other ValueEventArgs, or null, takes this branch and is logged and dropped, with
            // no level change and no display update.
            if (!(e is ActiveAccessControlLevelEventArgs activeAccessControlLevelEventArgs))
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0, "Incorrect input arguments provided.");
                return;
            }

            s_trace.TraceEvent(TraceEventType.Information, 0, $"Input For Remote {Name}, {Regular}, {Regularity}, New Level:");
            s_trace.TraceEvent(TraceEventType.Information, 0, $"{activeAccessControlLevelEventArgs.ActiveAccessControlLevel.Id}");
            // Manager state is set before SendToDisplays runs in this method.
            Singleton<AccessControlManager>.Instance.SetAccessLevelOfRemoteFpp(Regular, activeAccessControlLevelEventArgs.ActiveAccessControlLevel.Id);

            s_trace.TraceEvent(TraceEventType.Information, 0, "Input Sending to displays");
            SendToDisplays(activeAccessControlLevelEventArgs);
        }

        protected override void AccessControlConfigMappingsLoaded(object sender, EventArgs eventArgs)
        {
            if (!(eventArgs is ActiveAccessControlLevelLoadedEventArgs accessControlConfigMappingsLoadedEventArgs))
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0, "Incorrect loaded arguments provided.");
                return;
            }

            // Events for another regularity or another FPP index are ignored without logging; for
            // example, FppIndex 2 is skipped by the function whose Regular is 1.
            if (accessControlConfigMappingsLoadedEventArgs.Regularity != Regularity || accessControlConfigMappingsLoadedEventArgs.AccessControlLevelEventArgs.FppIndex != Regular)
            {
                return;
            }

            s_trace.TraceEvent(TraceEventType.Information, 0, $"Config Loaded For Remote {Name}, {Regular}, {Regularity}, Current Level:");
            s_trace.TraceEvent(TraceEventType.Information, 0, $"Config Loaded Sending to Remote displays: {accessControlConfigMappingsLoadedEventArgs.AccessControlLevelEventArgs.ActiveAccessControlLevel}");
            // Only displays are updated here; unlike Input, the manager is not called.
            SendToDisplays(accessControlConfigMappingsLoadedEventArgs.AccessControlLevelEventArgs);
        }
    }
}
