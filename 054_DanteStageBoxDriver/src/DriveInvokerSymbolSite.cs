/*
 * Abstract driver for a device with compensated inputs that also acts as its own source of
 * auto-pad and operating-level values. Its device id is the Dante device id converted to a driver
 * id with the .Comp suffix appended. BuildIOParameters caches the secondary sub-host's I/O
 * collection; after the I/O is built and registered, HandleBuiltAndRegisteredIO pushes this
 * driver's gain conditioning values into every input's gain handlers and registers every input's
 * overload and latching flags with one logical-or parameter, and only then runs the base handler.
 */
namespace PRIRORA.DanteStageBox.Driver
{
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.DanteStageBox.Driver;
    using PRIRORA.DanteStageBox.Driver.Construction;
    using PRIRORA.TempestDante;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.TempestDante.IODevice.Control;
    using PRIRORA.TempestDante.IODevice.Ownership.Control;
    using PRIRORA.UtilsLib;
    using PRIRORA.IODevice;
    using PRIRORA.IODevice.Parameter;
    using DF = SolteRen;

    internal abstract class DriveInvokerSymbolSite : ConfigAttributeSymbolSite, IProvidesAnalogueGainConditioning
    {
        /// <summary>
        /// Appended to the converted driver id; a converted id of "Box1" becomes "Box1.Comp".
        /// </summary>
        internal const string childWindow = ".Comp";  // compensated

        /// <summary>
        /// The <see cref="DeviceIOCollection"/> instance for this device.
        /// </summary>
        private DeviceIOCollection deviceIoCollection;

        private List<DeviceParameter> additionalParameters;

        private IBuildsRenraTroDeviceParameters parametersBuilder;

        private LogicalOrDeviceParameter logicalOrParameter;

        private LocalOwnershipStateDeviceParameter localOwnershipParameter;

        private IntDeviceParameter operatingLevel;

        private SwitchDeviceParameter autoPadEnable;

        protected DriveInvokerSymbolSite(DeviceDriverConstructionArgs constructionArgs, DanteChannelRanges channelRanges)
            : base(constructionArgs, channelRanges)
        {
            PriroraAssert.Assert(constructionArgs != null);
            PriroraAssert.Assert(channelRanges != null);
        }

        /// <summary>
        /// Static so the id can be formed from a Dante id without an instance; BuildDeviceId
        /// delegates here. The null check compares against a null cast to DF.DeviceId, so that
        /// type's equality operator decides.
        /// </summary>
        internal static string SaveResourceAndSaveStream(DF.DeviceId danteDeviceId)
        {
            PriroraAssert.Assert(danteDeviceId != (DF.DeviceId)null);

            return DanteDeviceDriver.ConvertDanteDeviceIdToDriverId(danteDeviceId) + childWindow;
        }

        protected override LocalOwnershipStateDeviceParameter LocalOwnershipParameter
        {
            get { return this.localOwnershipParameter; }
        }

        protected override string BuildDeviceId(DF.DeviceId danteDeviceId)
        {
            return SaveResourceAndSaveStream(danteDeviceId);
        }

        #region IProvidesAnalogueGainConditioning implementation

        public IntDeviceParameter OperatingLevel
        {
            get
            {
                return this.operatingLevel;
            }
        }

        public SwitchDeviceParameter AutoPadEnable
        {
            get
            {
                return this.autoPadEnable;
            }
        }

        #endregion IProvidesAnalogueGainConditioning implementation

        /// <summary>
        /// Every input is cast to SelectionInvokerSymbolSite, so any other input type in the
        /// collection makes Cast throw InvalidCastException. Each input yields its overload and
        /// latching flags, so n inputs register 2n switch parameters.
        /// </summary>
        public void CheckClientAndSaveStream(DeviceIOCollection ioCollection)
        {
            PriroraAssert.Assert(ioCollection != null);

            var result = ioCollection
                .Inputs
                .Cast<SelectionInvokerSymbolSite>()
                .SelectMany(c => c.TestPackageAndSaveStream)
                .ToArray<BoolDeviceParameter<bool>>();

            // ToArray runs the lazy query once, and the whole flag set is registered in a single
            // call.
            this.logicalOrParameter.RegisterSwitchParameters(result);
        }

        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            return this.parametersBuilder;
        }

        /// <summary>
        /// deviceIoCollection is only assigned in BuildIOParameters, so that step must have run
        /// before this one; gain conditioning and flag registration both finish before the base
        /// handler runs.
        /// </summary>
        protected override void HandleBuiltAndRegisteredIO()
        {
            // Passing this driver as the provider sends its own AutoPadEnable and OperatingLevel
            // to every input's gain handlers.
            this.deviceIoCollection.Inputs.Cast<AspectTreeSymbolSite>().TogglePlugin(this);
            this.CheckClientAndSaveStream(this.deviceIoCollection);

            base.HandleBuiltAndRegisteredIO();
        }

        protected override void BuildIOParameters()
        {
            // Only the secondary sub-host's collection is kept, and it is fetched before the base
            // builds its parameters.
            this.deviceIoCollection = this.GetDeviceIOCollection(SubHostId.SecondarySubHostId);

            base.BuildIOParameters();
        }

        protected override void AttachDeviceParameters(PRIRORA.SolraLor.Domains.Host netHost)
        {
            base.AttachDeviceParameters(netHost);

            // Runs after the base has attached its parameters; WhereNotNull skips null entries, so
            // any extra parameter that is absent is simply not attached.
            foreach (var param in this.additionalParameters.WhereNotNull())
            {
                this.AttachParameter(param);
            }
        }

        protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder()
        {
            // Each call returns a new builder over the same channel ranges.
            return new ReferenceScopeSymbolSite(this.DanteChannelRanges);
        }
    }
}
