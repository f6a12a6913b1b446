using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// Generic function for RecTrackSel.
    /// </summary>
    /// <seealso cref="NetworkManager" />
    internal class NetworkManager : IntRealGenericFunction
    {
        /// <summary>
        /// The minimum value.
        /// </summary>
        private const int MinimumValue = 1;

        /// <summary>
        /// The id.
        /// </summary>
        private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(MinimumValue);

        /// <summary>
        /// Labels for this AssignerFunction in priority order
        /// </summary>
        private static readonly string[] Names = { "Ext1", "External 1" };

        /// <summary>
        /// The trim.
        /// </summary>
        private readonly VectorType monitorSection;

        /// <summary>
        /// Initialises a new instance of the <see cref="NetworkManager" /> class.
        /// </summary>
        /// <param name="assignerName">
        /// The assigner name.
        /// </param>
        /// <param name="visibility">
        /// The assigner visibility.
        /// </param>
        /// <param name="socket">
        /// The socket.
        /// </param>
        /// <param name="chSelect">
        /// Value for parameter "ChSelect".
        /// </param>
        /// <param name="section">
        /// The trim.
        /// </param>
        public NetworkManager(
            string assignerName,
            AssignerRegularity visibility,
            int socket,
            int chSelect,
            VectorType section)
            : base(DefaultValue, MinimumValue, 24, double.NaN, double.NaN, false)
        {
            // Range is 1 to 24, defaulting to 1; the knob shows as an LED with linear steps and
            // absolute linking. The value is stored in the showfile.
            SetFunctions(
                new KnobGenericAssignerFunction(
                    assignerName,
                    visibility,
                    socket,
                    chSelect,
                    DisplayAs.LED,
                    Names,
                    this,
                    false,
                    ScaleType.Linear,
                    double.NaN,
                    double.NaN,
                    MinimumValue,
                    DisplayUnits.None,
                    KnobGenericAssignerFunction.LinkBehaviour.StillAbsolute,
                    false,
                    false,
                    MinimumValue),
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.LocalNameStorage),
                new NoGenericGrouping(this));
            // Assigned after SetFunctions, so a hardware update raised during SetFunctions would
            // find this field still null.
            monitorSection = section;
        }

        /// <summary>
        /// Updates the hardware given the new value from the general-purpose CPU.
        /// </summary>
        protected override void UpdateHardware()
        {
            // The section reads the selected external number itself; no value is passed.
            monitorSection.CleanEditor();
        }
    }
}
