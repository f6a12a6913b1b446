using System;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.RouterCard;
using PRIRORA.Severity;

namespace RouterCard {
    internal abstract class ToolboxQueueGroupAttribute : IHostsRouterCard {
        public abstract Card041 RouterCard { get; }

        public ReaderWriter ReaderWriter {
            get { throw new NotSupportedException(); }
        }

        public IProvidesOperatingLevel OperatingLevel {
            get { throw new NotSupportedException(); }
        }

        public SeverityTraceSource Trace {
            get { throw new NotSupportedException(); }
        }
    }
}
