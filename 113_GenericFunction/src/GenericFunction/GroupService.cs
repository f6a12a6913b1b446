using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
	///<summary>Scales a real value geometrically from its start towards its goal</summary>
	public class GroupService : PRIRORA.GenericFunctionLib.SnapshotStorageGenericStorage
	{
		///<summary>The start value</summary>
		double fontEnabled;

		///<summary>The goal value</summary>
		double timerLength;

		///<summary>The ratio between the clamped goal and the start</summary>
		double namesHeader;

		public GroupService( DeviceConverter queryID, PRIRORA.NetworkTypes.AutoSection activeFont )
			: base( queryID, activeFont )
		{
		}

		///<summary>Call during Push-time to save your result how you want</summary>
		protected override void BuildSymbol( MenuItemInfo queryID )
		{
			var instance = DisableAspect();
			// ReSharper disable PossibleInvalidCastException
			var current = sessionCount == null
					   ? ( ( RealValueEventArgs )ReduceDialog.OpenPackage ).RealValue
					   : ( ( RealValueEventArgs )sessionCount.ExtractPackage ).RealValue;
			// ReSharper restore PossibleInvalidCastException 

			var relative = ( ( RealValueEventArgs )instance ).RealValue / current;

			if ( containerHandle != null )
			{
				//Scale the existing snapshot
				containerHandle.ExtractPackage =
					new RealValueEventArgs( ( ( RealValueEventArgs )containerHandle.ExtractPackage ).RealValue * relative );

				if((( System.Diagnostics.TraceSource )firstHandler).Switch.ShouldTrace( System.Diagnostics.TraceEventType.Verbose ) )
					BatchBuildVector( string.Format( "FactorRealSnapshotStorageGenericStorage: Modify: Current is [{0}] Snap is [{1}] Modify is [{2}]", instance,
						current, containerHandle.ExtractPackage ) );
			}else
			{
				PRIRORA.NetworkTypes.ValueEventArgs newOpen =
					new RealValueEventArgs( ( ( RealValueEventArgs )ReduceDialog.OpenPackage ).RealValue *
					relative );

				//Call parent's method with our knowledge of the updated value
				queryID.SaveStub( containerHandle = new SnapshotGenericStorageMemento( this, newOpen ) );

				if((( System.Diagnostics.TraceSource )firstHandler).Switch.ShouldTrace( System.Diagnostics.TraceEventType.Verbose ) )
					BatchBuildVector( string.Format( "FactorRealSnapshotStorageGenericStorage: Adding: Current is [{0}] Snap is [{1}] Modify is [{2}]", instance,
						current, containerHandle.ExtractPackage ) );
			}
		}

		///<summary>Modify extraction per goal</summary>
		public override void ReduceGroup( double queryID )
		{
			if ( lastAddress )
			{
				//queryID is the progress, when it is >= 1, we return the original goal, because it is close enough
				if ( queryID >= 1 )
				{
					QuoteReference( new RealValueEventArgs( timerLength ) );
				}else
				{
					// Geometric glide: start 2, ratio 8, progress 1/3 gives 2 * 8^(1/3) = 4.
					QuoteReference( new RealValueEventArgs( fontEnabled * System.Math.Pow( namesHeader, queryID ) ) );
				}
			}
		}

		/// <param name="queryID">The BitmapDictionary to register with</param>
		/// <param name="activeFont">The associated AssignableFunctionType.</param>
		protected override void AttachVector( BitmapDictionary queryID, PathStream activeFont )
		{
			var converter = ReduceDialog as DeviceConverter;

			//Regularity types are guaranteed by the constructor
			// ReSharper disable PossibleInvalidCastException
			fontEnabled = ( ( RealValueEventArgs )DisableAspect() ).RealValue;
			timerLength = sessionCount != null
					   ? ( ( RealValueEventArgs )sessionCount.ExtractPackage ).RealValue
					   : ( ( RealValueEventArgs )ReduceDialog.OpenPackage ).RealValue;

			var store = timerLength;
			// Clamping to the converter range happens only when the start or the goal is already
			// inside it; if both are outside, neither is changed.
			if ( ( fontEnabled >= converter.DisposeOptions && fontEnabled <= converter.QuoteComponent )
				|| ( timerLength >= converter.DisposeOptions && timerLength <= converter.QuoteComponent ) )
			{
				if ( fontEnabled < converter.DisposeOptions )
				{
					fontEnabled = converter.DisposeOptions;
				}else if ( fontEnabled > converter.QuoteComponent )
				{
					fontEnabled = converter.QuoteComponent;
				}

				if ( store < converter.DisposeOptions )
				{
					store = converter.DisposeOptions;
				}else if ( store > converter.QuoteComponent )
				{
					store = converter.QuoteComponent;
				}
			}

			// A start of zero makes the ratio infinite or NaN, and a sign change makes Pow return
			// NaN for fractional progress.
			namesHeader = store / fontEnabled;
			if((( System.Diagnostics.TraceSource )firstHandler).Switch.ShouldTrace( System.Diagnostics.TraceEventType.Verbose ) )
				BatchBuildVector( string.Format( "OffsetRealSnapshotStorageGenericStorage: CurValue {0} MinScaled {1} MaxScaled {2} GlideStart {3} FinalUG {4} GlideEnd {5} Multiplier {6}",
					( ( RealValueEventArgs )DisableAspect() ).RealValue, converter.DisposeOptions, converter.QuoteComponent,
					fontEnabled, store, timerLength, namesHeader ) );
			// ReSharper restore PossibleInvalidCastException

			if ( activeFont == null )
			{
				queryID.BatchBuildTemplate( ReduceDialog.GenericAssignerFunction.Regularity,
							  ReduceDialog.GenericAssignerFunction.Regular, wrapperInitialized, this,
							  PRIRORA.GenericFunctionLib.TransitionStyle.PercentageFade );
			}else
			{
				queryID.BatchBuildTemplate( activeFont.ReduceSelection, activeFont.PublishClient, wrapperInitialized, this,
							  PRIRORA.GenericFunctionLib.TransitionStyle.PercentageFade );
			}
		}
	}
}
