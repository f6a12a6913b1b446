using JetBrains.Annotations;
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    ///     Provide common behaviour for all device drivers.
    /// </summary>
    internal abstract class DeviceDriverBase : PriroraDanteDeviceDriver, IOwnable
    {
        #region Constants and Fields

        /// <summary>
        /// Set once in the constructor and returned by DanteChannelRanges.
        /// </summary>
        private readonly DanteChannelRanges m_channelRange;

        /// <summary>
        /// Protected so that derived drivers can assign it. The OwnershipContext getter and Dispose
        /// both dereference it without a null check.
        /// </summary>
        protected LocalOwnershipEnforcer m_localOwnershipEnforcer;

        #endregion

        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="DeviceDriverBase" /> class.
        /// </summary>
        /// <param name="hardwareConstructionArgs"> The hardware construction arguments. </param>
        /// <param name="channelRange"> The channel range that will be allocated to the device. </param>
        internal DeviceDriverBase(DeviceDriverConstructionArgs hardwareConstructionArgs, DanteChannelRanges channelRange)
            : base(hardwareConstructionArgs.DevicesHost, hardwareConstructionArgs.IndexOnHost)
        {
            // The base constructor has already read hardwareConstructionArgs, so a null args value
            // fails before this assert.
            PriroraAssert.Assert(channelRange != null);

            m_channelRange = channelRange;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the common parameter name prefix.
        /// </summary>
        [NotNull]
        public override string ParameterNamePrefix => "DanteStageBox.Device.";

        /// <summary>
        /// Gets the ownership context.
        /// </summary>
        /// <value>The ownership context.</value>
        IOwnershipContext IOwnable.OwnershipContext
        {
            // Throws NullReferenceException if no enforcer has been assigned.
            get { return m_localOwnershipEnforcer.OwnershipContext; }
        }

        #region DeviceObject overrides

        /// <summary>
        /// Gets the <see cref="DanteChannelRanges"/> this device driver is associated with.
        /// </summary>
        [NotNull]
        public override DanteChannelRanges DanteChannelRanges
        {
            get
            {
                return m_channelRange;
            }
        }

        #endregion

        #endregion

        #region Protected methods

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // The finally block makes base.Dispose run even if disposing the enforcer throws.
            try
            {
                if (disposing)
                {
                    // Throws if no enforcer was assigned; the finally block still runs.
                    m_localOwnershipEnforcer.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #endregion
    }
}
