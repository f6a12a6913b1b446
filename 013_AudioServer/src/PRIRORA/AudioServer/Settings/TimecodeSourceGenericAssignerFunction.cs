/*
 * Assigner for the timecode source setting, shown as an enum with one short legend. AssignerAction
 * accepts only a TimecodeSourceValueEventArgs raw input and returns its Clone result. Any other
 * input type is traced along with the stack trace and then thrown. CollatePrepareData makes sure
 * the prepare data is a TimecodeSourcePrepareEventArgs and refreshes its valid sources from the
 * port manager before the base collation runs.
 */
using System;
using System.Diagnostics;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.TimecodeLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.Settings
{
    public class TimecodeSourceGenericAssignerFunction : GenericAssignerFunction
    {
        public TimecodeSourceGenericAssignerFunction(string name
            , AssignerRegularity regularity
            , int regular
            , int index
            , string shortLegend
            , GenericFunction genFunc
        ) :
        base(name, regularity, regular, index, DisplayAs.DisplayAsEnum, new[] { shortLegend }, genFunc, DisplayUnits.DisplayUnitsUnknown)
        {
        }
        //----------------------------------------------------------------------------------------------------------

        static SeverityTraceSource managerList = new SeverityTraceSource("TimecodeSourceGenericAssignerFunction");//create the severitytracesource object reference

        /// <summary>
        /// ignoreAction is always false, and the current display and ungrouped values are not used.
        /// Only the linked raw input decides the result.
        /// </summary>
        public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawInputVal, out bool ignoreAction)
        {
            ignoreAction = false;

            TimecodeSourceValueEventArgs s = linkedRawInputVal as TimecodeSourceValueEventArgs;
            if (s == null)
            {
                managerList.TraceEvent(TraceEventType.Error, 0, "linkedRawInputVal is not a TimecodeSourceValueEventArgs");
                managerList.TraceEvent(TraceEventType.Error, 0, "StackTrace:\n{0}", Environment.StackTrace);
                throw new ArgumentOutOfRangeException("linkedRawInputVal is not a TimecodeSourceValueEventArgs");
            }

            return (TimecodeSourceValueEventArgs)s.Clone();
        }

        /// <summary>
        /// The prepare data object is created only when it is missing or of another type.
        /// ValidSources is refreshed on every call, before the base method runs, so the base sees
        /// the current list.
        /// </summary>
        protected override void CollatePrepareData()
        {
            TimecodeSourcePrepareEventArgs sourcePreparedEventArgs = PrepareData as TimecodeSourcePrepareEventArgs;
            if (sourcePreparedEventArgs == null)
            {
                sourcePreparedEventArgs = new TimecodeSourcePrepareEventArgs();
                PrepareData = sourcePreparedEventArgs;
            }

            sourcePreparedEventArgs.ValidSources = Singleton<TimecodePortManager>.Instance.GetAllValidSources();

            base.CollatePrepareData();
        }
    }
}
