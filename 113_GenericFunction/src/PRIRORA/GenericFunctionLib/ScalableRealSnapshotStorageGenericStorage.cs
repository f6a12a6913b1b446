using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib{
	///<summary>Scalable storage instances update their value a fraction of the way between the current value and the initial snapshot value, with the fraction depending on the snapshot's kind of filtering - e.g. Distance or LogDistance. Even if the current value itself is not from a Scalable GenericStorage, this class will use whatever its value is as "100% of the way to the target involved" for the purposes of this calculation.</summary>
	public abstract class ScalableRealSnapshotStorageGenericStorage:SnapshotStorageGenericStorage,IScalesRealFunctionValues{
		///<summary>Contains the scaling and glide parameters of a single glide event. The subvalues of these parameters all fit within the overall (Scaled)MinValue/(Scaled)MaxValue bounds of their owning RealGenericFunction (some are just possibly clipped off against those bounds, to ensure this.)</summary>
		protected class GlideData{
			///<summary>The initial glide value, which is already clipped to lie within the GenericFunction value bounds.</summary>
			public double GlideInitialScaledValue {get;set;}

			///<summary>The final glide value, which is already clipped to lie within the GenericFunction value bounds.</summary>
			public double GlideFinalScaledValue {get;set;}

			///<summary>The ending value of this glide, which is not scaled at all.</summary>
			public double GlideEndValue {get;set;}
		}

		///<summary>The parameters of the glide currently in progress, or null if none.</summary>
		private GlideData m_glideData;

		///<summary>Scaling function used by this storage: computes a value from the original start and end values, the scale fraction and an optional new start value. If newStartValue is not provided then originalStartValue is assumed.</summary>
		public abstract double ScaleValue(double originalStartValue,double originalEndValue,double scaleFraction=1.0,double? newStartValue=null);

		///<summary>Ctor. dynamicallyAutomateValue defaults to true.</summary>
		protected ScalableRealSnapshotStorageGenericStorage(RealGenericFunction genericFunction,AutoSection autoSection,bool? dynamicallyAutomateValue=null):base(genericFunction,autoSection,dynamicallyAutomateValue){
		}

		protected override void RelativeUpdate(ISnapshot snapShot){
			ValueEventArgs curValue=GetUngroupedValueToUse();
			// Without a current memento the function's initial value stands in as the snapshot
			// value.
			double origValue=((RealValueEventArgs)GenericFunction.InitValue).RealValue;
			double snapValue=m_currentMemento==null?origValue:((RealValueEventArgs)m_currentMemento.Value).RealValue;
			double currentValue=((RealValueEventArgs)curValue).RealValue;
			// An existing edit memento is adjusted in place, so repeated updates accumulate onto
			// its value instead of adding another memento to the snapshot.
			if(m_editMemento!=null){
				// The change from snapshot value to current value is applied on top of the edit
				// memento's present value.
				double ofDifference=ScaleValue(snapValue,currentValue,1,((RealValueEventArgs)m_editMemento.Value).RealValue);
				m_editMemento.Value=new RealValueEventArgs(ofDifference);
				if(s_trace.Switch.ShouldTrace(System.Diagnostics.TraceEventType.Verbose)==true){
					DebugMe(string.Format("ScalableRealSnapshotStorageGenericStorage: RelativeUpdate: Current is [{0}] Snap is [{1}] Modify is [{2}]",curValue,snapValue,m_editMemento.Value));
				}
			}else{
				// The first update starts from the initial value, so the stored value is the
				// initial value moved by the current change from the snapshot value.
				double newValue=ScaleValue(snapValue,currentValue,1,origValue);
				// The new memento is remembered as the edit memento so later updates in this edit
				// take the in-place branch.
				snapShot.Add(m_editMemento=new SnapshotGenericStorageMemento(this,new RealValueEventArgs(newValue)));
				if(s_trace.Switch.ShouldTrace(System.Diagnostics.TraceEventType.Verbose)==true){
					DebugMe(string.Format("ScalableRealSnapshotStorageGenericStorage: RelativeUpdate: Adding: Current is [{0}] Snap is [{1}] Modify is [{2}]",curValue,snapValue,m_editMemento.Value));
				}
			}
		}

		///<summary>Fired on each glide time-change event using the player.</summary>
		public override void FirePercentage(double percentage){
			// Fractions at or above 1.0 end the glide and play out the exact end value.
			double fraction=percentage;
			if(m_somethingToFire==true){
				// The glide data is copied to a local so clearing it at the end does not affect
				// the read in this call.
				var gd=m_glideData; if(gd!=null){
					if(fraction>=1.0){
						// The unclipped snapshot value is played out, so the final value can lie
						// outside the scaled bounds the glide itself was clipped to.
						PlayoutValue(new RealValueEventArgs(gd.GlideEndValue),FunctionNewValueOrigin.SnapshotRecall);
						// Clearing the glide makes further calls after completion do nothing.
						m_glideData=null;
					}else{
						// No new start is passed, so the intermediate value lies between the
						// clipped initial and final values.
						PlayoutValue(new RealValueEventArgs(ScaleValue(gd.GlideInitialScaledValue,gd.GlideFinalScaledValue,fraction)),FunctionNewValueOrigin.SnapshotRecall);
					}
				}
			}
		}

		protected override void AddToCrossfadeCollection(ISnapshotCrossfadeCollection crossfadeCollection,SnapshotFilterArgs filterArgs){
			RealGenericFunction rgf=(RealGenericFunction)GenericFunction;
			double curValue=((RealValueEventArgs)GetUngroupedValueToUse()).RealValue;
			double snapValue=m_currentMemento!=null?((RealValueEventArgs)m_currentMemento.Value).RealValue:((RealValueEventArgs)GenericFunction.InitValue).RealValue;
			double glideInitial,glideFinal;
			GetGlideInitialAndFinalValues(curValue,snapValue,out glideInitial,out glideFinal);
			// Any glide already in progress is replaced; the new one starts from the current
			// value, not from where the old glide was heading.
			m_glideData=new GlideData{GlideInitialScaledValue=glideInitial,GlideFinalScaledValue=glideFinal,GlideEndValue=snapValue};
			if(s_trace.Switch.ShouldTrace(System.Diagnostics.TraceEventType.Verbose)==true){
				DebugMe(string.Format("ScalableRealSnapshotStorageGenericStorage: CurValue {0} MinScaled {1} MaxScaled {2} GlideStart {3} GlideEnd {4} GlideInitial {5} GlideFinal {6}",((RealValueEventArgs)GetUngroupedValueToUse()).RealValue,rgf.MinScaledValue,rgf.MaxScaledValue,curValue,snapValue,glideInitial,glideFinal));
			}
			// Without filter arguments the regularity settings of the assigner function are used.
			if(filterArgs==null){
				crossfadeCollection.Add(((AssignableFunction)GenericFunction.GenericAssignerFunction).Regularity,((AssignableFunction)GenericFunction.GenericAssignerFunction).Regular,m_autoSection,this,TransitionStyle.PercentageFade);
			}else{
				crossfadeCollection.Add(filterArgs.Regularity,filterArgs.Regular,m_autoSection,this,TransitionStyle.PercentageFade);
			}
		}

		///<summary>Computes the glide range between which the value of this storage will change.</summary>
		public void GetGlideInitialAndFinalValues(double startValue,double endValue,out double glideInitialValue,out double glideFinalValue){
			RealGenericFunction rgf=(RealGenericFunction)GenericFunction;
			glideInitialValue=startValue;
			glideFinalValue=endValue;
			// Each end is clamped on its own to the scaled bounds; with bounds 0 to 10, a start of
			// -4 and end of 12 give a glide from 0 to 10.
			if(glideInitialValue<rgf.MinScaledValue){
				glideInitialValue=rgf.MinScaledValue;
			}else if(glideInitialValue>rgf.MaxScaledValue){
				glideInitialValue=rgf.MaxScaledValue;
			}
			if(glideFinalValue<rgf.MinScaledValue){
				glideFinalValue=rgf.MinScaledValue;
			}else if(glideFinalValue>rgf.MaxScaledValue){
				glideFinalValue=rgf.MaxScaledValue;
			}
		}
	}
}
