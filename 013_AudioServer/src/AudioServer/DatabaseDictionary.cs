using System;
using System.Diagnostics;
using PRIRORA.AudioServer.Common;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.SystemHealthMonitor;
using RealValueEventArgs = PRIRORA.NetworkTypes.RealValueEventArgs;

namespace AudioServer
{
	/// <summary>
	/// Modulation depth control.
	/// </summary>
	internal class DatabaseDictionary : RealGenericFunction
	{
		/// <summary>
		/// Static, so one shared instance serves every depth control; the base call limits values
		/// to 0–100.
		/// </summary>
		private static readonly RealValueEventArgs optionsToken = new RealValueEventArgs(8);
		private ChorusStereoBlock nodeEnabled;

		/// <summary>
		/// Creates the modulation depth control.
		/// </summary>
		/// <param name="nameToken"></param>
		/// <param name="reasonCount"></param>
		/// <param name="syncObjectLength"></param>
		/// <param name="activeKeywords"></param>
		/// <param name="activeNames"></param>
		public DatabaseDictionary(string nameToken, int reasonCount, AssignerRegularity syncObjectLength, int activeKeywords, ChorusStereoBlock activeNames) :
			base(optionsToken, 0, 100, double.NaN, double.NaN, false)
		{
			// Kept for UpdateHardware, which sends each change on through this page.
			nodeEnabled = activeNames;

			// Add the funcions based on the Core Class Type of this instance.
			//
			SetFunctions(new KnobGenericAssignerFunction(nameToken, syncObjectLength, reasonCount, activeKeywords,
								DisplayAs.DisplayAsPercent, StandardLegends.ModDepthLegends, this, false), 
						 new OffsetRealSnapshotStorageGenericStorage(this, activeNames.AutoSection),

						//Grouping
						new OffsetRelativeMasterSlaveGenericGrouping(this, null)
				);
		}
		private void DeployAssistant()
		{
		}

		/// <summary>
		/// This is the main method for the class - all parameter changes come
		/// here, ready to be output.
		/// </summary>
		protected override void UpdateHardware()
		{
			// Logged at Verbose level, so it appears only when the trace source lets verbose
			// events through.
			ChorusStereoBlock.logger.TraceEvent(TraceEventType.Verbose, 
			               0,
			               "ChorusStereoModDepthFunction: Update Hardware called with value {0}", CurrentRealValue);

			// Every value change reaches the hardware only through the owning page; logging comes
			// first so the value is recorded even if forwarding fails.
			nodeEnabled.UpdateModDepth();

		}
	}
}
