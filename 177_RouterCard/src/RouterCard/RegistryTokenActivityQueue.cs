/*
 * Abstract IHostsRouterCard whose subclasses supply only RouterCard. ReaderWriter, OperatingLevel
 * and Trace throw NotSupportedException on every read, so code holding this host can use only
 * RouterCard without an exception.
 */
using System;
using System.Diagnostics;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.IOCard;
using PRIRORA.RouterCard;
using PRIRORA.TalbeVik.Diagnostics;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;


namespace RouterCard
{
    internal abstract class RegistryTokenActivityQueue: IHostsRouterCard
    {
        public abstract Card041 RouterCard
        {
            get;
        }

        public ReaderWriter ReaderWriter
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public IProvidesOperatingLevel OperatingLevel
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public SeverityTraceSource Trace
        {
            get
            {
                throw new NotSupportedException();
            }
        }
    }
}
