using PRIRORA.Blacklight.GenericControl.Reporting;
using PRIRORA.IODevice.GenericControl.Reporting;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using System;

namespace PRIRORA.Blacklight.GenericControl
{
	/// <summary>
	/// Sets up UDE %Functions and Reports for <see cref="PrimaryBlacklightPortDriver"/>.
	/// </summary>
	internal sealed class GroupDictionary : DeploymentSet
	{

		/// <summary>
		/// Instantiate an instance of <see cref="GroupDictionary"/>.
		/// </summary>
		/// <param name="blacklightPortDriver">
		/// PhysicalPort driver for a Mojo/Digiface identified by %BlacklightPortDriver::IndexInRange == 0.
		/// </param>
		/// <param name="deviceManager">
		/// Global deviceManager to which the BlacklightDevice instance given to the <see cref="PrimaryBlacklightPortDriver"/> will have learned . For this, the BlacklightDevice must have been added to the %deviceManager first,
		///  e.g. BlacklightDevice needs to have been learned.
		/// </param>
		public GroupDictionary(PrimaryBlacklightPortDriver blacklightPortDriver, DeviceManager deviceManager)
			: base(blacklightPortDriver)
		{
			PriroraAssert.Assert(blacklightPortDriver != null, "primaryBlacklightPortDriver is null");
			PriroraAssert.Assert(deviceManager != null, "bulkIODeviceManager is null");

			// Built here rather than in InitControl so NodeHelper below can be given it before any
			// configuration change arrives.
			m_madiOnBlacklightController = new MadiOnBlacklightController(blacklightPortDriver.MadiOnBlacklight, deviceManager);
			
			// Bridge-mode clearing of MADI devices applies only to live builds.
			if (Options.Options.IsLiveFamily)
			{
				new NodeHelper(blacklightPortDriver, deviceManager, m_madiOnBlacklightController);
			}			
		}

		/// <summary>
		/// MADI PhysicalPorts and functions controller.
		/// </summary>
		public MadiOnBlacklightController MadiOnBlacklightController
		{
			get
			{
				PriroraAssert.Assert(m_madiOnBlacklightController != null, "m_madiOnBlacklightController is null");
				return m_madiOnBlacklightController;
			}
		}

		/// <summary>
		///     <see cref="PrimaryBlacklightPortDriver"/>
		/// </summary>
		public override void InitControl()
		{
			base.InitControl();

			// Safe cast because the constructor only accepts a PrimaryBlacklightPortDriver.
			var primaryBlacklightPortDriver = (PrimaryBlacklightPortDriver)BlacklightPortDriver;

			// The port mode provider must be set before HandleInitControlComplete so the driver
			// sees it when completing initialisation.
			if (Options.Options.SupportsBlacklightPortModes)
			{
				// Configured PhysicalPort Mode
				primaryBlacklightPortDriver.SetBlacklightPortModesProvider(new BlacklightPortFunctionsBuilder(FunctionIdBuilder, primaryBlacklightPortDriver));
			}
			BlacklightPortDriver.HandleInitControlComplete();

			// Report Blacklight Device Type (read only)
			new ActivityCollection(FunctionIdBuilder.BuildFunctionId("BlacklightDeviceType"), primaryBlacklightPortDriver);

			// Function Configured Blacklight Device Type
			new MenuProvider(FunctionIdBuilder.BuildFunctionId("ConfiguredBlacklightDeviceType"), primaryBlacklightPortDriver);

			// Subscribe before the first update so a change during setup is not lost;
			// UpdateDeviceType then applies the current value once.
			primaryBlacklightPortDriver.DetectedDeviceTypeChanged += HandleDeviceTypeChanged;

			UpdateDeviceType();
		}

		/// <summary>
		/// Handle detected device type changed.
		/// </summary>
		private void HandleDeviceTypeChanged(object sender, EventArgs e)
		{
			UpdateDeviceType();
		}

		/// <summary>
		/// Update the <see cref="MadiOnBlacklightController"/>' information for the detected device type.
		/// </summary>
		private void UpdateDeviceType()
		{
			m_madiOnBlacklightController.ApplyDeviceType(((PrimaryBlacklightPortDriver)BlacklightPortDriver).DetectedDeviceType);
		}

		#region Private Members

		private readonly MadiOnBlacklightController m_madiOnBlacklightController;

		#endregion
	}
}
