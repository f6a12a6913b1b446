using System;
using System.Text;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.TalbeVik
{
    /// <summary>
    ///     Class to provide a delegate implementation for IPerformsInit.
    /// </summary>
    public delegate void InitElementImpl(InitParameters parameters);

    /// <summary>
    ///     Delegate implementation for IPerformsInit.
    /// </summary>
    public class InitElement : IPerformsInit
    {
        /// <summary>
        /// Trace, timer, name and delegate are all required; the constructor stores them as given
        /// and checks none for null.
        /// </summary>
        [NotNull] private readonly SeverityTraceSource initTrace;
        [NotNull] private readonly InitTimer initTimer;
        [NotNull] private readonly string name;
        [NotNull] private readonly InitElementImpl impl;

        /// <summary>
        ///     Constructor taking the delegate.
        /// </summary>
        public InitElement([NotNull] SeverityTraceSource initTrace, [NotNull] InitTimer timer, [NotNull] string name,
            [NotNull] InitElementImpl impl)
        {
            this.initTrace = initTrace;
            initTimer = timer;
            this.name = name;
            this.impl = impl;
        }

        [NotNull]
        private SeverityTraceSource InitTrace
        {
            get { return initTrace; }
        }

        [NotNull]
        private InitTimer InitTimer
        {
            get { return initTimer; }
        }

        /// <summary>
        ///     Returns the name of this entry.
        /// </summary>
        [NotNull]
        public string Name
        {
            get { return name; }
        }

        [NotNull]
        private InitElementImpl Impl
        {
            get { return impl; }
        }

        /// <summary>
        ///     Method to perform initialisation.
        /// </summary>
        /// <param name="parameters">User parameters.</param>
        public void PerformInit([NotNull] InitParameters parameters)
        {
            try
            {
                InitTrace.TraceInformation(Name);
                // The delegate runs inside InitTimer.Init under this element's name, so the time
                // of each step is recorded against the same name that was just traced.
                InitTimer.Init(Name, () => Impl(parameters));
            }
            catch (Exception ex)
            {
                // The failure is asserted first and then rethrown unchanged, so an enclosing
                // InitSection sees the original exception and stops its remaining entries.
                PriroraAssert.Assert(false, string.Format("InitElement {0}: Initialisation failed with {1}", Name, ex));
                throw;
            }
        }

        /// <summary>
        ///     Print out the initialisation elements.
        /// </summary>
        /// <param name="stringBuilder"></param>
        /// <param name="prefix"></param>
        public void Print(StringBuilder stringBuilder, string prefix = "")
        {
            // Elements are leaves, so printing writes one indented line and never recurses.
            stringBuilder.Append(prefix).AppendLine(Name);
        }
    }
}
