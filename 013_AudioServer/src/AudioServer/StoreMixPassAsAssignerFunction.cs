/*
 * Enum-displayed assigner function that hands incoming text to a callback given at construction;
 * the constructor registers the legend strings, and Input forwards the text of each
 * TextValueEventArgs while tracing an error for any other value.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioServer
{
    internal class StoreMixPassAsAssignerFunction : DisableableAssignerFunction
    {
        private static readonly SeverityTraceSource parentReason = new SeverityTraceSource("StoreMixPassAsAssignerFunction");
        private readonly Action<string> reasonAvailableAndcurrentKeywords;

        public StoreMixPassAsAssignerFunction(string queryHeader, AssignerRegularity currentKeywords, int firstUserData, int timerMap, string[] nodeLength, Action<string> nextReason)
            : base(queryHeader, currentKeywords, firstUserData, timerMap, DisplayAs.DisplayAsEnum, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet)
        {
            AddLegends(nodeLength);
            reasonAvailableAndcurrentKeywords = nextReason;
        }

        protected override void Input(ValueEventArgs e)
        {
            if (e is TextValueEventArgs tve)
            {
                // The callback runs synchronously inside Input; a null callback would throw here.
                reasonAvailableAndcurrentKeywords(tve.TxtValue);
            }
            else
            {
                // Non-text values are dropped after this trace, and the callback is not called.
                parentReason.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Input() received value of unsupported type {0}.", e.GetType());
            }
        }
    }
}
