/*
 * Wraps a named init delegate as one step of the init tree. PerformInit traces the name and runs
 * the delegate with the shared parameters through the InitTimer under that name. On any exception
 * it raises an assertion carrying the name and the error, then rethrows. Print writes the prefixed
 * name as a single line.
 */
using System;
using System.Text;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.TalbeVik
{
    public class InitElement : IPerformsInit
    {
        private readonly SeverityTraceSource initTrace;

        private readonly InitTimer timer;

        private readonly string name;

        private readonly InitElementImpl impl;

        public InitElement(SeverityTraceSource initTrace, InitTimer timer, string name, InitElementImpl impl)
        {
            this.initTrace = initTrace;
            this.timer = timer;
            this.name = name;
            this.impl = impl;
        }

        private SeverityTraceSource InitTrace
        {
            get
            {
                return initTrace;
            }
        }

        private InitTimer InitTimer
        {
            get
            {
                return timer;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
        }

        private InitElementImpl Impl
        {
            get
            {
                return impl;
            }
        }

        public void PerformInit(InitParameters parameters)
        {
            try
            {
                InitTrace.TraceInformation(Name);

                InitTimer.Init(Name, () => Impl(parameters));
            }
            catch (Exception ex)
            {
                PriroraAssert.Assert(false, string.Format("InitElement '{0}': Initialisation failed with {1}", Name, ex));
                // Rethrowing keeps the original stack and stops the enclosing section's loop, so
                // the later entries of that section are skipped.
                throw;
            }
        }

        public void Print(StringBuilder stringBuilder, string prefix = "")
        {
            stringBuilder.Append(prefix).AppendLine(Name);
        }
    }
}
