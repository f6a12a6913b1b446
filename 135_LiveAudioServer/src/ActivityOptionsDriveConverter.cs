/*
 * Creates one GPIO-linked switch function for a single analogue channel, identified on the network
 * as "FaderDim" and on the assigner as "SoloGpiDimLink", with a default value of false. It stores
 * its state through showfile storage and uses no grouping.
 */
namespace LiveAudioServer
{
	using PRIRORA.AssignerLib;
	using PRIRORA.AudioServer;
	using PRIRORA.AudioServer.GPIOLogic;
	using PRIRORA.GenericFunctionLib;
	using PRIRORA.NetworkTypes;
	using PRIRORA.UtilsLib;

	public sealed class ActivityOptionsDriveConverter : LocalGpioLinkGenericFuncion
	{
		private static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.False;


		public ActivityOptionsDriveConverter(
			int analogueNumber, bool isValid, ushort gpioNumber)
			: base(
				defaultValue, new NetworkFunctionId(
											"FaderDim",
											AssignerRegularity.Analogue,
											analogueNumber,
											0,
											AssignerFunctionLocation.LocalOwner),
				gpioNumber)
		{
			SwitchGenericAssignerFunction switchGenericAssignerFunction =
				new SwitchGenericAssignerFunction(
					"SoloGpiDimLink",
					AssignerRegularity.Analogue,
					analogueNumber,
					0,
					new[] { "GLNK", "Link to GPI " + gpioNumber },
					this);
			// SetFunctions ties together the assigner switch, showfile storage and the no-grouping
			// policy, so the switch built above must exist before this call.
			SetFunctions(switchGenericAssignerFunction, new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.GenericFunction), new NoGenericGrouping(this));
			// An invalid link still gets built and registered; only its assigner switch is marked
			// invalid.
			if (!isValid)
			{
				switchGenericAssignerFunction.SetValidity(false);
			}
		}
	}
}
