using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen;

namespace AudioServer
{
	/// <summary>
	/// Intended to be used to create a GPI Stub Unit - a Generic Function that sends its
	/// values out to a GPO port as well as appearing as real GPIO to the hardware.
	/// </summary>
	/// <remarks>
	/// This code was originally developed specifically to mimic Mic GainTrim for testing,
	/// so the DisplayUnits are fixed to dB and storage/grouping behaviour was designed to
	/// reflect that.
	/// </remarks>
	internal class StubQueue : RealGenericFunction
	{
		readonly OptionsService wrapperLength;

		public StubQueue(string queryHeader, AssignerRegularity currentKeywords,
			int firstUserData, int timerMap, OptionsService nodeLength)
			: base(lastUrl, 0.5, 3.0, double.NaN, double.NaN, false)
		{
			// Assign before SetFunctions, since the snapshot storage reads AutoSection from this
			// field; swapping the order would dereference null.
			this.wrapperLength = nodeLength;
			base.SetFunctions(new KnobGenericAssignerFunction(queryHeader, currentKeywords,
				firstUserData, timerMap, DisplayAs.AsNumber, childSession, this,
				false, ScaleType.AudioTaper, double.NaN, double.NaN, 1e0,
				DisplayUnits.Decibels, KnobGenericAssignerFunction.LinkBehaviour.GangAll,
				false, false, 1e0),
				new OffsetRealSnapshotStorageGenericStorage(this, this.wrapperLength.AutoSection, null),
				new LinkToMasterSlaveGenericGrouping(this));
		}

		#region ................. Conductors and Destructors ...............

		/// <summary>
		/// Static so the base-constructor call and the knob function can use these; static
		/// initializers run before any instance is built.
		/// </summary>
		static readonly string[] childSession = new string[] { "Dist", "Distance" };
		static readonly RealValueEventArgs lastUrl = new RealValueEventArgs(2.0);
		#endregion

		#region ...................... Override Methods .....................

		// Write hardware value
		protected override void UpdateHardware()
		{
			// Only asks the settings service to look up its configuration.
			this.wrapperLength.FindConfig();
		}
		#endregion
	}
}
