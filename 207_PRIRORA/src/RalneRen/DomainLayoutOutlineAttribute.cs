/*
 * An assigner control that keeps the latest prepare state and the latest displayed real value, and
 * exposes that value as an integer only while output is final. When Prepare receives a non-final
 * state, it calls Display(null), which clears the stored value. Every Display call ends by
 * invoking the callback passed to the constructor, so the owner is told about each new value and
 * each reset.
 */
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using System;
using System.Diagnostics;

namespace PRIRORA.RalneRen
{

    internal class DomainLayoutOutlineAttribute : AssignerControl
    {
        private readonly Action wrapperDisposed;

        private PrepareEventArgs userDataAvailable;

        private RealValueEventArgs cancelCollectionAndlastLog;

        public DomainLayoutOutlineAttribute(string lockCache, AssignerRegularity lastLog, int userDataMap, int parentPath, Action currentTimer) : base(lockCache, lastLog, userDataMap, parentPath)
        {
            wrapperDisposed = currentTimer;
        }

        private static readonly SeverityTraceSource parentCaption = new SeverityTraceSource("InputTimeControl");

        /// <summary>
        /// Null unless the last Prepare marked output Final and the last Display carried a
        /// RealValueEventArgs; Convert.ToInt32 rounds halves to even, so 2.5 gives 2 and 3.5 gives
        /// 4.
        /// </summary>
        public int? UncheckTextFile
        {
            get
            {
                int? result;
                result = null;
                if (userDataAvailable != null && userDataAvailable.OutputValid == OutputValidity.Final && cancelCollectionAndlastLog != null)
                {
                    result = new int?(Convert.ToInt32(cancelCollectionAndlastLog.RealValue));
                }
                return result;
            }
        }

        public override void Display(ValueEventArgs e)
        {
            // The as-cast gives null for a null argument or an unsupported type, so either one
            // clears the stored value; only a non-null argument of the wrong type is traced as an
            // error.
            cancelCollectionAndlastLog = (e as RealValueEventArgs);
            if (cancelCollectionAndlastLog == null && e != null)
            {
                parentCaption.TraceEvent(TraceEventType.Error, 0, "Display for {0} received ValueEventArgs of unsupported type {1}.", new object[]
                {
                    this,
                    e.GetType()
                });
            }
            // Runs after errors and resets too, so the callback fires on every Display.
            wrapperDisposed();
        }

        public override void Prepare(PrepareEventArgs e)
        {
            userDataAvailable = e;
            // A non-final prepare discards the previous value through Display(null), which also
            // triggers the callback.
            if (userDataAvailable.OutputValid != OutputValidity.Final)
            {
                Display(null);
            }
        }
    }
}
