using System.Collections.Generic;
using System.Linq;
using SolteRen;
using JetBrains.Annotations;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    ///     Provide common behaviour for device objects with audio I/O and a device object.
    /// </summary>
    internal abstract class MultipleDeviceDriver : DeviceDriverBase, IProvidesAnalogueGainConditioning
    {
        #region Constants and Fields

        /// <summary>
        /// Suffix appended to the converted Dante id, so the driver id always ends in ".Comp".
        /// </summary>
        internal const string ThingName = ".Comp";

        private DeviceIOCollection m_analogueInputOutputChannels;

        private List<DeviceParameter> m_deviceParameters;

        private IBuildsRenraTroDeviceParameters m_ionInfoList;

        private LogicalOrDeviceParameter m_localOwnershipDerivedParameter;

        private LocalOwnershipStateDeviceParameter m_localOwnershipStateDeviceParameter;

        private IntDeviceParameter m_operatingLevel;
        private SwitchDeviceParameter m_autoPadEnable;

        #endregion

        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="MultipleDeviceDriver" /> class.
        /// </summary>
        /// <param name="hardwareConstructionArgs"> The hardware construction arguments. </param>
        /// <param name="channelRange"> The channel range that will be allocated to the device. </param>
        protected MultipleDeviceDriver(DeviceDriverConstructionArgs hardwareConstructionArgs, DanteChannelRanges channelRange)
            : base(hardwareConstructionArgs, channelRange)
        {
            // The base constructor already reads hardwareConstructionArgs, so a null one fails
            // before this assert is reached.
            PriroraAssert.Assert(hardwareConstructionArgs != null);
            PriroraAssert.Assert(channelRange != null);
        }

        #endregion

        #region Internal static methods

        /// <summary>
        /// Build the driver id for a Dante device.
        /// </summary>
        /// <param name="deviceId">The Dante device id.</param>
        /// <returns>The driver id.</returns>
        internal static string BuildDriverDeviceId([NotNull] DeviceId deviceId)
        {
            PriroraAssert.Assert(deviceId != null);

            // The same Dante id always maps to the same driver id, because this method only
            // concatenates.
            return DanteDeviceDriver.ConvertDanteDeviceIdToDriverId(deviceId) + ThingName;
        }

        #endregion

        #region Interface properties

        /// <summary>
        /// Gets the builder for all the user settable parameters of the network object.
        /// </summary>
        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            return m_ionInfoList;
        }

        #endregion

        #region Protected properties

        /// <summary>
        /// Gets the local ownership.
        /// </summary>
        /// <value>The LocalOwnership.</value>
        protected override LocalOwnershipStateDeviceParameter LocalOwnershipParameter
        {
            get { return m_localOwnershipStateDeviceParameter; }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the operating level parameter.
        /// </summary>
        public IntDeviceParameter OperatingLevel
        {
            // This supplies the operating level that ConfigureParameters reads, unlike
            // GainConditioningProvider, which throws here.
            get { return m_operatingLevel; }
        }

        /// <summary>
        /// Gets the AutoPad enable parameter.
        /// </summary>
        public SwitchDeviceParameter AutoPadEnable
        {
            get { return m_autoPadEnable; }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Register the parameters of the inputs that are refreshed when local ownership is established.
        /// </summary>
        /// <param name="analogueInputsOutputs">The IO objects of the device.</param>
        public void RegisterLocalOwnershipRefreshParameters([NotNull] DeviceIOCollection analogueInputsOutputs)
        {
            PriroraAssert.Assert(analogueInputsOutputs != null);

            // Cast throws InvalidCastException if any input is not a
            // CompensatedAnalogueInputChannelDriver.
            BoolDeviceParameter<bool>[] refreshParameters =
                analogueInputsOutputs.Inputs
                .Cast<CompensatedAnalogueInputChannelDriver>()
                .SelectMany(c => c.LocalOwnershipRefreshParameters)
                .ToArray();

            // The flags registered here feed the derived logical OR parameter, whose field must
            // already be set.
            m_localOwnershipDerivedParameter.RegisterSwitchParameters(refreshParameters);
        }

        #endregion

        #region DeviceDriverBase overrides

        /// <summary>
        /// Build the device id from the Dante device id.
        /// </summary>
        protected override string BuildDeviceId(DeviceId danteDeviceId)
        {
            return BuildDriverDeviceId(danteDeviceId);
        }

        /// <summary>
        /// Handle the IO objects that were built and adjust the integration accordingly.
        /// </summary>
        protected override void HandleBuiltAndRegisteredIO()
        {
            // This relies on BuildIOParameters having assigned m_analogueInputOutputChannels
            // first. The device passes itself as the source of the AutoPad setting and the
            // operating level.
            m_analogueInputOutputChannels.Inputs
                .Cast<IActionCollection>()
                .ConfigureParameters(this);

            // Registered before the base handler runs, so the refresh parameters exist when the
            // base continues.
            RegisterLocalOwnershipRefreshParameters(m_analogueInputOutputChannels);

            // The base handler runs last, after gain ranges and ownership refresh are in place.
            base.HandleBuiltAndRegisteredIO();
        }

        /// <summary>
        /// Build the IO parameters.
        /// </summary>
        protected override void BuildIOParameters()
        {
            // Must run before HandleBuiltAndRegisteredIO, which dereferences this field.
            m_analogueInputOutputChannels =
                GetDeviceIOCollection(SubHostId.DanteDevice);

            base.BuildIOParameters();
        }

        /// <summary>
        /// Apply device parameters.
        /// </summary>
        protected override void AttachDeviceParameters([NotNull] Host host)
        {
            // Attach the base class parameters first so that parameters that are refreshed in a certain addition order always occur so.
            base.AttachDeviceParameters(host);

            //// Attach parameters that are unique to this class.
            foreach (DeviceParameter p in m_deviceParameters.WhereNotNull())
            {
                // Null entries are skipped by WhereNotNull; m_deviceParameters itself must not be
                // null.
                AttachParameter(p);
            }
        }

        /// <summary>
        /// Gets the builder of the audio IO objects of the device.
        /// </summary>
        [NotNull]
        protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder()
        {
            // A new builder is created on each call, sharing this driver's channel ranges.
            return new StageBoxAudioDeviceIOBuilder(DanteChannelRanges);
        }

        #endregion
    }
}
