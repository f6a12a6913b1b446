/*
 * Abstract host whose subclasses supply the router card. The reader-writer, operating level and
 * trace members are not available here and throw NotSupportedException when read.
 */
using PRIRORA.IODevice;
using PRIRORA.IOCard;
using PRIRORA.SolraLor;
using System;
using PRIRORA.Severity;
using PRIRORA.IODevice.Memory;
using PRIRORA.RouterCard;
using System.Diagnostics;

namespace RouterCard
{
    abstract class DockingPaneScopeConditionInfo : IHostsRouterCard
    {
        public abstract Card041 RouterCard { get; }

        protected DockingPaneScopeConditionInfo()
        {
        }
        public ReaderWriter ReaderWriter { get { throw new NotSupportedException(); } }

        public IProvidesOperatingLevel OperatingLevel { get { throw new NotSupportedException(); } }

        public SeverityTraceSource Trace { get { throw new NotSupportedException(); } }
    }
}
