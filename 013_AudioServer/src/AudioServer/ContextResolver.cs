/*
 * Wraps a trigger-style switch that calls CloseClient on the ResourceTree given at construction
 * each time TriggerInput fires, after logging an Information event. The three childSession strings
 * and the AssignMe and MuteMe LED statuses go straight to the TriggerSwitchGenericFunction base.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using System.Diagnostics;

namespace AudioServer
{
    internal class ContextResolver : TriggerSwitchGenericFunction
    {
        private readonly ResourceTree pathToken;

        private static readonly string[] childSession = { "CpyP", "Copy Pan", "Copy Main Path Pan to Send Pan" };

        /// <summary>
        /// The source is created with SourceLevels.Warning; the Information event written in
        /// TriggerInput ranks below Warning.
        /// </summary>
        private static readonly SeverityTraceSource parentReason = new SeverityTraceSource("CopyMainPanToSendPanFunction", SourceLevels.Warning);


        /// <summary>
        /// Note the argument order: AssignerRegularity comes second and the ints come third and
        /// fourth, unlike the knob functions in this document.
        /// </summary>
        public ContextResolver(string queryHeader, AssignerRegularity currentKeywords, int firstUserData, int timerMap, ResourceTree nodeLength)
            : base(queryHeader, currentKeywords, firstUserData, timerMap, childSession, LedStatus.AssignMe, LedStatus.MuteMe)
        {
            pathToken = nodeLength;
        }

        protected override void TriggerInput()
        {
            parentReason.TraceEvent(TraceEventType.Information, "{0} About to copy Main pans to per-send Pans", GenericAssignerFunction.Id);

            pathToken.CloseClient();
        }
    }
}
