using PRIRORA.GenericFunctionLib;

namespace PRIRORA.GenericFunctionLib
{
	/// <summary>This type of GenericStorage transitions the AssignableFunction towards the goal
	/// by starting at a value and ending at another.</summary>
	public class ConditionEditor : PRIRORA.GenericFunctionLib.SnapshotStorageGenericStorage
	{
		///<summary>The start value</summary>
		double fontEnabled;

		///<summary>The goal value</summary>
		double timerLength;

		///<summary>The difference between the clamped goal and the start</summary>
		double activeMessage;

		public ConditionEditor(DeviceConverter queryID, PRIRORA.NetworkTypes.AutoSection activeFont)
			: base(queryID, activeFont)
		{
		}

		///<summary>Call during Push-time to save your result how you want</summary>
		protected override void BuildSymbol( MenuItemInfo queryID )
		{
			var instance = DisableAspect();
			// ReSharper disable PossibleInvalidCastException
			var current = sessionCount == null
					   ? ( ( PRIRORA.NetworkTypes.RealValueEventArgs )ReduceDialog.OpenPackage ).RealValue
					   : ( ( PRIRORA.NetworkTypes.RealValueEventArgs )sessionCount.ExtractPackage ).RealValue;
			// ReSharper restore PossibleInvalidCastException 

			var relative = ( ( PRIRORA.NetworkTypes.RealValueEventArgs )instance ).RealValue - current;

			if ( containerHandle != null )
			{
				//Offset the existing snapshot
				containerHandle.ExtractPackage =
					new PRIRORA.NetworkTypes.RealValueEventArgs( ( ( PRIRORA.NetworkTypes.RealValueEventArgs )containerHandle.ExtractPackage ).RealValue + relative );

				if ( ( ( System.Diagnostics.TraceSource )firstHandler ).Switch.ShouldTrace( System.Diagnostics.TraceEventType.Verbose ) )
					BatchBuildVector( string.Format( "OffsetRealSnapshotStorageGenericStorage: RelativeUpdate: Current is [{0}] Snap is [{1}] Modify is [{2}]", instance,
						current, containerHandle.ExtractPackage ) );
			}else
			{
				var newOpen =
					new PRIRORA.NetworkTypes.RealValueEventArgs( ( ( PRIRORA.NetworkTypes.RealValueEventArgs )ReduceDialog.OpenPackage ).RealValue +
					relative );

				// Assigning containerHandle here makes later BuildSymbol calls offset it instead
				// of adding a new memento.
				queryID.SaveStub( containerHandle = new SnapshotGenericStorageMemento( this, newOpen ) );

				if ( ( ( System.Diagnostics.TraceSource )firstHandler ).Switch.ShouldTrace( System.Diagnostics.TraceEventType.Verbose ) )
					BatchBuildVector( string.Format( "OffsetRealSnapshotStorageGenericStorage: RelativeUpdate: Adding: Current is [{0}] Snap is [{1}] Modify is [{2}]", instance,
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
					// At progress 1 or more the unclamped goal is returned exactly, not the
					// clamped end.
					QuoteReference( new PRIRORA.NetworkTypes.RealValueEventArgs( timerLength ) );
				}else
				{
					// Linear glide: start 2, delta 6, progress 0.5 gives 5.
					QuoteReference( new PRIRORA.NetworkTypes.RealValueEventArgs( fontEnabled + ( activeMessage * queryID ) ) );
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
			fontEnabled = ((PRIRORA.NetworkTypes.RealValueEventArgs)DisableAspect()).RealValue;
			timerLength = sessionCount != null
					   ? ( ( PRIRORA.NetworkTypes.RealValueEventArgs )sessionCount.ExtractPackage ).RealValue
					   : ( ( PRIRORA.NetworkTypes.RealValueEventArgs )ReduceDialog.OpenPackage ).RealValue;

			var store = timerLength;
			// Clamping happens only when the start or the goal already lies within the converter
			// range; if both are outside, neither is clamped.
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

			// Delta uses the clamped goal, so the glide may end short of timerLength until
			// progress reaches 1.
			activeMessage = store - fontEnabled;
			if ( ( ( System.Diagnostics.TraceSource )firstHandler ).Switch.ShouldTrace( System.Diagnostics.TraceEventType.Verbose ) )
				BatchBuildVector( string.Format( "OffsetRealSnapshotStorageGenericStorage: CurValue {0} MinScaled {1} MaxScaled {2} GlideStart {3} FinalUG {4} GlideEnd {5} Delta {6}",
					( ( PRIRORA.NetworkTypes.RealValueEventArgs )DisableAspect() ).RealValue, converter.DisposeOptions,
					converter.QuoteComponent, fontEnabled, store, timerLength, activeMessage ) );
			// ReSharper restore PossibleInvalidCastException

			if ( activeFont == null )
			{
				queryID.BatchBuildTemplate( ReduceDialog.GenericAssignerFunction.Regularity,
							  ReduceDialog.GenericAssignerFunction.Regular, wrapperInitialized, this,
							  TransitionStyle.PercentageFade );
			}else
			{
				queryID.BatchBuildTemplate( activeFont.ReduceSelection, activeFont.PublishClient, wrapperInitialized, this,
							  TransitionStyle.PercentageFade );
			}
		}
	}
}
