/*
 * Provides the dual-band crossover frequency as a real-valued knob function with a default of 400
 * Hz, passing 300 Hz and 700 Hz as further frequency arguments to the base. It is displayed as a
 * frequency with two labels. Snapshot storage uses the owning block's AutoSection, and
 * UpdateHardware hands control to that block's AllocateBitmap, which writes the value as float
 * into the decoder process.
 */
namespace AudioServer
{
	using PRIRORA.GenericFunctionLib;
	using PRIRORA.NetworkTypes;
	
	using AmbisonicsDecoder2DualBandFreqFunction = PRIRORA.GenericFunctionLib.RealGenericFunction;

	// Function representing AmbisonicsDecoder2DualBandFreq
	internal class ProjectFactory : AmbisonicsDecoder2DualBandFreqFunction
	{
		static readonly RealValueEventArgs logEnabled = new RealValueEventArgs(
  		  400.0d
  		  );

		static readonly string[] nextUri = new string[]{"Freq", "Crossover Freq"};

		readonly MenuItemContext rootUserData;

		public ProjectFactory(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, MenuItemContext activeNames)
		  : base(logEnabled,
		  300.0d,  //Hz
		  700.0d,  //Hz
		  double.NaN, //Hz
		  double.NaN, //Hz
		  false
		  )
		{
			// Assigned before SetFunctions because the snapshot storage reads AutoSection from the
			// owner.
			this.rootUserData = activeNames;

			this.SetFunctions(new KnobGenericAssignerFunction(nameToken,
			  reasonCount,
			  syncObjectLength,
			  activeKeywords,
			  DisplayAs.DisplayAsFreq,
			  nextUri,
			  this
			  ),
			  new FactorRealSnapshotStorageGenericStorage(this, this.rootUserData.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this)
                );
		}

		protected override void UpdateHardware()
		{
			this.rootUserData.AllocateBitmap();
		}
	}
}
