using System.Diagnostics;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioServer
{
	/// <summary>
	/// Bass knob, from -12 to +12 in 1.0 steps, default 0, shown as an offset in decibels.
	/// </summary>
	internal class BassAmpBassFunction : RealGenericFunction
	{
		private static readonly RealValueEventArgs optionsToken = new RealValueEventArgs(0);

		private static readonly string[] nextUri = new[] { "Bass" };

		private readonly MethodType valuesToken;

		public BassAmpBassFunction(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, MethodType activeNames)
			: base(optionsToken, -12.0, 12.0, double.NaN, double.NaN, false)
		{
			valuesToken = activeNames;

			SetFunctions
			(
				new KnobGenericAssignerFunction
				(
					nameToken,				//	string rawName,					// eg. "This.View0.Display Mode"
					reasonCount,			//	AssignerRegularity regularity,	// opposite of GenericFunction below
					syncObjectLength,		//	int regular,					// opposite of GenericFunction below
					activeKeywords,			//	int assignerChannelCount,
					DisplayAs.DisplayAsReal, //	ViewControlType paramTypeForControlRegister
					nextUri,				//	string [] legends,
					this,					//	GenericFunction implementingFunction,
					false,					//	bool logarithmicReference
					ScaleType.Linear,		//	ScaleType defaultScaleType = ScaleType.Linear,
					double.NaN,				//	double defaultMin = double.NaN,
					double.NaN,				//	double defaultMax = double.NaN,
					1.0,				    //	stepSize,
					DisplayUnits.DisplayUnitsUnknown,	//	DisplayUnits defaultDisplayUnits = DisplayUnits.AutoSection;
					KnobGenericAssignerFunction.LinkBehaviour.Independent // overrideRelLinkBehaviour = RelLinkBehaviour.Independent,
				),
				new OffsetRealSnapshotStorageGenericStorage(this, activeNames.AutoSection),
				new OffsetRelativeMasterSlaveGenericGrouping(this)
			);
		}

		private void DeployAssistant()
		{
		}

		protected override void UpdateHardware()
		{
			MethodType.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "BassAmpBassFunction: Update Hardware called with value {0}", CurrentRealValue.RealValue);
			// Only signals the owning object; the value itself is read there rather than passed
			// on.
			valuesToken.ClearAddin();
		}
	}
}
