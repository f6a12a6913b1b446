using PRIRORA.AssignerLib;
using PRIRORA.AudioServer;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.GenericFunctionLib;

namespace AudioServer
{
    /// <summary>
    /// A control that allows users to select a format
    /// </summary>
    internal class PackageList : GenericAssignerFunction
    {
        private static readonly SeverityTraceSource logSource = new SeverityTraceSource("FormatGenericAssignerFunction");
        private static readonly string[] Labels = { "Frmt", "Format" };

        /// <summary>
        /// Constructor.
        /// </summary>
        public PackageList(string name, AssignerRegularity id, int min, int max, GenericFunction genericFunction)
                : base(name, id, min, max, DisplayAs.DisplayAsFormat, Labels, genericFunction, DisplayUnits.DisplayUnitsUnknown)
        {
        }

        /// <summary>
        /// Accepts the requested format only if a format with its ID exists
        /// </summary>
        /// <param name="currentDisplayValue"></param>
        /// <param name="currentUngroupedValue"></param>
        /// <param name="linkedRawInputVal">The requested format</param>
        /// <param name="ignoreAction">Set when the request is rejected</param>
        /// <returns>The value to apply</returns>
        public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawInputVal, out bool ignoreAction)
        {
            ignoreAction = false;

            // Only a SetFormatValueEventArgs carries a format ID; any other value type is
            // rejected.
            SetFormatValueEventArgs targetFormatEventValue = linkedRawInputVal as SetFormatValueEventArgs;

            if (targetFormatEventValue == null)
            {
                logSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "AssignerAction: linkedRawInputVal is not a SetFormatValueEventArgs");
                ignoreAction = true;
                // Wrong input type returns null with ignoreAction set, so callers must check
                // ignoreAction before using the result.
                return null;
            }

            logSource.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "AssignerAction: desiredFormat ID Value {0}", targetFormatEventValue.FormatIdValue);

            // An ID with no matching format is logged and ignored; the request itself is returned
            // unchanged rather than null.
            if (Format.FindById(targetFormatEventValue.FormatIdValue) == null)
            {
                logSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "AssignerAction: couldn't find format for ID {0}", targetFormatEventValue.FormatIdValue);
                ignoreAction = true;
                return targetFormatEventValue;
            }

            // A known ID is passed on as a FormatIdValueEventArgs, the type the rest of the chain
            // expects.
            return new FormatIdValueEventArgs(targetFormatEventValue.FormatIdValue);
        }
    }
}
