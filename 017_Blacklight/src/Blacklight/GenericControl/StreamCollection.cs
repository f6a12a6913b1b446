using System;
using PRIRORA.BulkIO;
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.GenericControl;

namespace Blacklight.GenericControl
{
    /// <summary>
    /// Provides functions for the control of a Blacklight connector.
    /// </summary>
    internal sealed class StreamCollection : DialogStream
    {
        #region Fields

        private readonly MadiOnBlacklightController madiController;

        #endregion

        #region Constructors

	    /// <summary>
        /// Initializes a new instance of the <see cref="StreamCollection" /> class.
        /// </summary>
        /// <param name="parentLine">The parent line.</param>
        /// <param name="deviceManager">The source to which network audio channels are to be mapped.</param>
        public StreamCollection(PrimaryBlacklightPortDriver parentLine, DeviceManager deviceManager) : base(parentLine)
        {
            // The MADI controller is built from the primary driver, which is why this class takes
            // a primary driver rather than any port driver.
            madiController = new MadiOnBlacklightController(parentLine.MadiOnBlacklight, deviceManager);
        }

        #endregion

        #region Inspectors/Mutators

        /// <summary>
        /// A provider of information relating to this link's sources' state.
        /// </summary>
        public MadiOnBlacklightController ChangeFileAndTestStream { get { return madiController; } }

        #endregion
        
        #region Methods

        /// <summary>
        /// Initializes the control.
        /// </summary>
        public override void InitControl()
        {
            // Base functions are registered first, then the device type functions that only
            // primary links publish.
            base.InitControl();

            // These two functions subscribe to the driver themselves, separately from the handler
            // below.
            new ConditionAttribute(FunctionIdBuilder.BuildFunctionId("BlacklightDeviceType"), DeleteFileAndTestStream);

            new DiskSettings(FunctionIdBuilder.BuildFunctionId("ConfiguredBlacklightDeviceType"), DeleteFileAndTestStream);

            // Subscribing before applying the current type means no change is missed; calling
            // InitControl twice would subscribe twice.
            DeleteFileAndTestStream.DetectedDeviceTypeChanged += OnDetectedDeviceTypeChanged;

            // The current detected type is applied straight away, so the MADI mapping is correct
            // before any change event fires.
            ApplyDetectedDeviceType();
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Handles the <see cref="BlacklightPortDriver.DetectedDeviceTypeChanged" /> event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnDetectedDeviceTypeChanged(object sender, EventArgs e)
        {
            ApplyDetectedDeviceType();
        }

        #endregion

        #region State change event handlers

        /// <summary>
        /// Connects the detected device type to Blacklight network MADI controller.
        /// </summary>
        private void ApplyDetectedDeviceType()
        {
            // The detected type, not the configured one, decides the channel mapping.
            madiController.ApplyDeviceType(DeleteFileAndTestStream.DetectedDeviceType);
        }

        #endregion
    }
}
