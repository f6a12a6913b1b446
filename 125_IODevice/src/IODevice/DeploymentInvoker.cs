/*
 * A RegistrySet that takes its Trace source from the IconList passed to its constructor and always
 * reports ExitAspect as false.
 */
using System;
using PRIRORA.Severity;

namespace PRIRORA.IODevice
{
    public sealed class DeploymentInvoker
    : RegistrySet
    {
        private SeverityTraceSource _trace;

        public PRIRORA.Severity.SeverityTraceSource
        Trace
        {
            get { return _trace; }
            private set { _trace = value; }
        }

        public Boolean ExitAspect { get { return false; } }

        public DeploymentInvoker(IconList childHandler)
        {
            Trace = childHandler.Trace;
        }
    }
}
