/*
 * Defines two stage-box drivers on EditorConverter: one with 8 inputs and 8 outputs, and one with
 * 16 inputs and no outputs. Each driver holds one static DanteChannelRanges that it hands to the
 * base constructor. Each nested Factory is exported to MEF as a DeviceDriverFactory and gets its
 * classification through an importing constructor. Its SearchDevice override is the only code that
 * calls the driver's private constructor. Each constructor calls FinishInit only after the base
 * constructor has received the channel ranges.
 */
using System.ComponentModel.Composition;
using PRIRORA.DanteStageBox.Annotations;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.DanteStageBox.Driver.Models;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.DanteStageBox.Driver
{
	[DeviceClassificationAttribute("8 I/O Dante Stage Box", false)]
	[StageBoxDeviceContractsAttribute]
	[StageBoxSpecification(8, 8, 4, 4)]
	internal sealed class EightInOutDriver : EditorConverter
	{
		public const ushort NumberOfAudioInputs = 8;
		
		public const ushort NumberOfAudioOutputs = 8;
		
		/// <summary>
		/// This is static, so it is built once and shared by every instance. It is built from the
		/// public constants, so the advertised counts and the ranges agree.
		/// </summary>
		private static readonly DanteChannelRanges channelRanges = new DanteChannelRanges(new RangeSpecifier(NumberOfAudioInputs, 0), new RangeSpecifier(NumberOfAudioOutputs, 0));
		
		private EightInOutDriver(DeviceDriverConstructionArgs args) : base(args, EightInOutDriver.channelRanges)
		{
			// FinishInit runs in the most derived constructor, after the base has been given the
			// ranges.
			this.FinishInit();
		}
		
		[Export(typeof(DeviceDriverFactory))]
		internal sealed class Factory : StoreOptions<EightInOutDriver>
		{
		    [ImportingConstructor]
            public Factory (UncompensatedEightInOutClassification classification) : base(classification)
            { }
	    
			/// <summary>
			/// The driver's constructor is private, so creation goes through this override. The
			/// nested class can reach that constructor.
			/// </summary>
			protected override DeviceDriverBase SearchDevice(DeviceDriverConstructionArgs args)
			{
				return new EightInOutDriver(args);
			}
		}
		
	}
	
	[StageBoxSpecification(16, 0, 4, 4)]
	[StageBoxDeviceContractsAttribute]
	[DeviceClassificationAttribute("16 In Dante Stage Box", false)]
	internal sealed class SixteenInDriver : EditorConverter
	{
    	public const ushort NumberOfAudioInputs = 16;
    	
    	/// <summary>
    	/// This uses the literal 16 rather than NumberOfAudioInputs, so the two must be changed
    	/// together. The output range is given a count of 0.
    	/// </summary>
    	private static readonly DanteChannelRanges channelRanges = new DanteChannelRanges (new RangeSpecifier (16, 0), new RangeSpecifier (0, 0));
    	
	    private SixteenInDriver (DeviceDriverConstructionArgs args) : base(args, channelRanges)
	    {
            this.FinishInit ();
	    }

	    [Export (typeof (DeviceDriverFactory))]
	    internal sealed class Factory : StoreOptions<SixteenInDriver>
	    {
            /// <summary>
            /// Unlike the 8 I/O factory, this importing constructor is private.
            /// </summary>
            [ImportingConstructor]
	        private Factory (UncompensatedSixteenInClassification classification) : base(classification)
	        { }

	        protected override DeviceDriverBase SearchDevice (DeviceDriverConstructionArgs args)
	        {
	            return new SixteenInDriver (args);
	        }
	    }

	}
}
