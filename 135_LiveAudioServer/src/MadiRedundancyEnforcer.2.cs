/*
 * Forces redundancy on for the primary MADI ports of one bulk I/O family while the sample rate is
 * 48 kHz. The flag is evaluated in the constructor and again whenever the controller reports a
 * sample rate change or cleared snapshot data. Each assignment to ForcingRedundancyOn immediately
 * pushes the value to every primary port's RedundancyEnabledStateFunction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.ConsoleIO;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
	public class MadiRedundancyEnforcer
	{
		private readonly BulkIOFamilyController familyController;
		private bool forcingRedundancyOn;
		private SampleRate sampleRate;

		public MadiRedundancyEnforcer(BulkIOFamilyController familyController, ConsoleSampleRateStatus sampleRateStatus)
		{
			PriroraAssert.Assert(familyController != null);
			// The status must already hold a rate. It is read only here; after that, the rate
			// follows the controller's SampleRateChanged event.
			PriroraAssert.Assert(sampleRateStatus.SampleRate.HasValue);
			this.familyController = familyController;
			sampleRate = sampleRateStatus.SampleRate.Value;
			ForcingRedundancyOn = IsRedundancyRequired();
			this.familyController.SampleRateChanged += OnSampleRateChanged;
			this.familyController.ClearedSnapshotData += OnClearedSnapshotData;
		}

		private bool IsRedundancyRequired()
		{
			// For example, a change event carrying 48k yields true and forces redundancy on, while
			// any other rate yields false and releases it.
			return sampleRate == SampleRate.Sample48k;
		}

		public BulkIOFamilyController FamilyController
		{
			get { return familyController; }
		}

		private IEnumerable<RedundancyEnabledStateFunction> RedundancyEnabledStateFunctions
		{
			get
			{
				// Recomputed on each enumeration, so the flag reaches the ports that exist on the
				// controllers at that moment.
				return familyController.MadiPortRangeControllers.SelectMany(GetRedundancyFunctions);
			}
		}

		public bool ForcingRedundancyOn
		{
			get { return forcingRedundancyOn; }
			protected set
			{
				forcingRedundancyOn = value;
				ApplyForcingRedundancy();
			}
		}

		public virtual void UpdateForcingRedundancy()
		{
			ForcingRedundancyOn = IsRedundancyRequired();
		}

		protected void ApplyForcingRedundancy()
		{
			foreach (var redundancyEnabledStateFunction in RedundancyEnabledStateFunctions)
			{
				redundancyEnabledStateFunction.ForcingRedundancyOn = ForcingRedundancyOn;
			}
		}

		private IEnumerable<RedundancyEnabledStateFunction> GetRedundancyFunctions(MadiPortRangeController portRangeController) { return portRangeController.PrimaryMadiPortControllers.Select(GetRedundancyFunction); }

		private RedundancyEnabledStateFunction GetRedundancyFunction(MadiPortController portController) { return portController.RedundancyEnabledStateFunction; }

		private void OnSampleRateChanged(object sender, SampleRateEventArgs e)
		{
			sampleRate = e.SampleRate;
			UpdateForcingRedundancy();
		}

		/// <summary>
		/// Re-applies the rule for the stored rate, putting the port functions back in step with it
		/// after snapshot data is cleared.
		/// </summary>
		private void OnClearedSnapshotData(object sender, EventArgs e)
		{
			ForcingRedundancyOn = IsRedundancyRequired();
		}
	}
}
