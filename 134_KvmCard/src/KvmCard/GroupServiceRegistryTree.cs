using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace KvmCard
{
    /// <summary>
    /// <p>
    /// Defines the KVM Control function within the ASSIGNER networking environment.
    /// </p>
    /// </summary>
    /// <seealso cref="AssignerFunction"/>
    public class GroupServiceRegistryTree : AssignerFunction
    {
        #region Variables
        private readonly FunctionHelperRegistryTree kvmDriver;
        #endregion

        #region Constructors
        /// <summary>
        /// <p>
        /// Constructor Initialises the KVMControl function within the ASSIGNER networking environment.
        /// </p>
        /// </summary>
        public GroupServiceRegistryTree(FunctionHelperRegistryTree driver)
            : base("KVM Control",
                 AssignerRegularity.Three,
                 AssignerRegularityHelper.Min(AssignerRegularity.Three),
                 0,
                 DisplayAs.KvmSerial,
                 null,
                 InputValidity.Two,
                 OutputValidity.Two,
                 DisplayUnits.One,
                 LedColourType.Off,
                 true)
        {
            kvmDriver = driver;
        }
        #endregion

        #region Methods
        /// <summary>
        /// This trace source is static, so every instance of the function writes to the same trace
        /// source.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("KvmAssignerFunction", true);
        /// <summary>
        /// <p>
        /// Interprets an input value dependent upon its type.
        /// </p>
        /// </summary>
        /// <param name="e">Value of the input</param>
        protected override void Input(ValueEventArgs e)
        {
            // Only KvmFunctions enum values reach the driver. Any other argument type, or a null
            // one, fails the pattern match and is logged as an error rather than thrown.
            if (e is EnumValueEventArgs<KvmFunctions> data)
            {
                trace.TraceInformation("Sending value {0} to the KVM", data.EnumValue);
                // The command is passed to the card on the calling thread, so a slow driver call
                // holds up delivery of the input.
                kvmDriver.AllocatePageAndTestStream(data.EnumValue);
            }
            else
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Expected a KvmFunctions Enum");
        }
        #endregion
    }
}
