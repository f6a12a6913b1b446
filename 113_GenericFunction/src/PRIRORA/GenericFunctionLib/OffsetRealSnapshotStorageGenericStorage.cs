using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib{
	///<summary>Real-valued offset SnapshotGenericStorage adjusts memorize/recall values upon snapshot recall by the LastActiveTime/LastRecallTime elapsed delta product.</summary>
	public class OffsetRealSnapshotStorageGenericStorage:ScalableRealSnapshotStorageGenericStorage{
		///<summary>Ctor. dynamicallyAutomateValue:=true for default behavior of ScalableRealSnapshotStorageGenericStorage.</summary>
		public OffsetRealSnapshotStorageGenericStorage(RealGenericFunction genericFunction,AutoSection autoSection,bool? dynamicallyAutomateValue=null):base(genericFunction,autoSection,dynamicallyAutomateValue){
		}

		public override double ScaleValue(double originalStartValue,double originalEndValue,double scaleFraction=1.0,double? newStartValue=null){
			// The offset moves the new start by the same difference the original pair spans: start
			// 2, end 5, fraction 0.5 and new start 10 give 10+3*0.5=11.5; with no new start this
			// is a plain linear interpolation.
			return ((newStartValue ?? originalStartValue)+(originalEndValue-originalStartValue)*scaleFraction);
		}
	}
}
