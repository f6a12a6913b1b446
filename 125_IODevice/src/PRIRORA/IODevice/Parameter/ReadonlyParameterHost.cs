using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.Severity;

namespace PRIRORA.IODevice.Parameter
{
    /// <summary>A parameter host that represents memory that cannot be written
    /// to by the ACD22 or SUSS.
    /// </summary>
    public sealed class ReadonlyParameterHost : IHostsDeviceParameters
    {
        #region Private fields

        /// <summary>
        /// Read-only after construction. It is returned through the explicit
        /// IHostsDeviceParameters.Family member.
        /// </summary>
        private readonly Families family;

        /// <summary>The SeverityTraceSource to use for tracing on all funcions/methods</summary>
        private SeverityTraceSource trace;

        #endregion Private fields

        #region Construction and initialisation

        /// <summary>Initializes a new instance of the ReadOnlyParameterHost class.</summary>
        /// <param name="card">card whose trace source is used</param>
        /// <param name="family">parameter family of this host</param>
        public ReadonlyParameterHost(Card card, Families family)
        {
            // Shares the card's trace source instead of creating its own. A null card throws here.
            Trace = card.Trace;
            this.family = family;
        }

        #endregion Construction and initialisation

        #region Public properties

        /// <value>The SeverityTraceSource to use for tracing on all functions/methods. This is used for both Category = Information and Error</value>
        public SeverityTraceSource Trace
        {
            get { return trace; }
            private set { trace = value; }
        }

        /// <summary>
        /// Always false. This host never accepts writes.
        /// </summary>
        public bool CanBeWrittenTo => false;

        #endregion

        #region Explicit interface implementations

        Families IHostsDeviceParameters.Family => family;
        /// <summary>
        /// Names of hosted parameters get an empty prefix and suffix, so they keep their given
        /// names unchanged.
        /// </summary>
        string IHostsDeviceParameters.ParameterNamePrefix => string.Empty;
        string IHostsDeviceParameters.ParameterNameSuffix => string.Empty;

        #endregion Explicit interface implementations
    }
}
