using System.Diagnostics;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioServer
{
	/// <summary>
	/// Drive knob, 0 to 100 percent in 1.0 steps, default 50, the midpoint.
	/// </summary>
	internal class BassAmpDriveFunction : RealGenericFunction
	{
		private static readonly RealValueEventArgs optionsToken = new RealValueEventArgs(50);

		private static readonly string[] nextUri = new[] { "Drve", "Drive" };

		private readonly MethodType valuesToken;

		public BassAmpDriveFunction(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, MethodType activeNames)
			: base(optionsToken, 0.0, 100.0, double.NaN, double.NaN, false)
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
					DisplayAs.DisplayAsPercent, //	ViewControlType paramTypeForControlRegister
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
			MethodType.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "BassAmpDriveFunction: Update Hardware called with value {0}", CurrentRealValue.RealValue);
			// Only signals the owning object; the value itself is read there rather than passed
			// on.
			valuesToken.FreeVector();
		}
	}
}
