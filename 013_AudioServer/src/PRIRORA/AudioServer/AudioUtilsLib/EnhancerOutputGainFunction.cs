using System;
using System.Diagnostics;
using PRIRORA.GenericFunctionLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.AudioUtilsLib
{
	/// <summary>
	/// The enhancer's output gain knob (written from EnhancerProcessingBlock, which makes it and
	/// reads its value in UpdateOutGain): in dB, -20 to +20 as the block's input gain knob.
	/// </summary>
	class EnhancerOutputGainFunction : RealGenericFunction
	{
		EnhancerProcessingBlock parentProcessingBlock ;

		static RealValueEventArgs constructionOptions = new RealValueEventArgs( 0 ) ;

		public EnhancerOutputGainFunction( String name, int index,
									AssignerRegularity regularity, int instance,
									EnhancerProcessingBlock parentProcessingBlock ) : base( constructionOptions, -20, 20, double.NaN, double.NaN, false )
		{
			this.parentProcessingBlock = parentProcessingBlock ;

			SetFunctions(
				new KnobGenericAssignerFunction( name, regularity, index, instance,
											DisplayAs.DisplayAsGain,
											StandardLegends.FxOutputGainLegends,
											this,
											false, ScaleType.Linear, double.NaN, double.NaN, 1,
											DisplayUnits.DisplayUnitsUnknown, KnobGenericAssignerFunction.LinkBehaviour.Independent, false, false, 1d ),
				new OffsetRealSnapshotStorageGenericStorage( this, parentProcessingBlock.AutoSection ),
				new OffsetRelativeMasterSlaveGenericGrouping( this )
			) ;
		}

		protected override void UpdateHardware()
		{
			EnhancerProcessingBlock.traceSource.TraceEvent( TraceEventType.Verbose, 0,
					"EnhancerOutputGainFunction: Update Hardware called with value {0}", this.CurrentRealValue ) ;

			parentProcessingBlock.UpdateOutGain() ;
		}
	}
}
