/*
 * Wraps a primary Blacklight port driver and adds a MADI-on-Blacklight controller built from the
 * driver's MADI part and the device manager. After the base initialization, InitControl creates
 * the device-type output functions. It then keeps the MADI controller in step with the detected
 * device type, applying it once and again on every change.
 */
namespace Blacklight.GenericControl
{
	using System;
	using PRIRORA.Blacklight;
	using PRIRORA.Blacklight.GenericControl;
    using PRIRORA.BulkIO;

	/// <summary>Controls the Blacklight functionality of a primary Blacklight port.</summary>
	sealed class PrimaryBlacklightController : PaneToken
	{
		readonly MadiOnBlacklightController madiController;

		public PrimaryBlacklightController(PrimaryBlacklightPortDriver ioManager, DeviceManager deviceManager)
			: base(ioManager)
		{
			this.madiController = new MadiOnBlacklightController(ioManager.MadiOnBlacklight, deviceManager);
		}

		public MadiOnBlacklightController MadiController
		{
			get { return this.madiController; }
		}

		public override void InitControl()
		{
			base.InitControl();
			// Neither function is stored; the event handlers they attach in their constructors
			// keep them reachable through the driver.
			new DetectedDeviceTypeFunction(FunctionIdBuilder.BuildFunctionId("BlacklightDeviceType"), this.ExitLine);
			new ConfiguredDeviceTypeFunction(FunctionIdBuilder.BuildFunctionId("ConfiguredBlacklightDeviceType"), this.ExitLine);
			this.ExitLine.DetectedDeviceTypeChanged += this.OnDetectedDeviceTypeChanged;
			this.ApplyDetectedDeviceType();
		}

		private void OnDetectedDeviceTypeChanged(object sender, EventArgs e)
		{
			this.ApplyDetectedDeviceType();
		}

		void ApplyDetectedDeviceType()
		{
			this.madiController.ApplyDeviceType(this.ExitLine.DetectedDeviceType);
		}
	}
}
