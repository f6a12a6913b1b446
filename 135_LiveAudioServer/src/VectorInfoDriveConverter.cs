/*
 * Creates one GPIO-linked switch function for a single analogue channel, identified on the network
 * as "FaderMute" and on the assigner as "SoloGpiMuteLink", with a default value of false. It
 * stores its state through showfile storage and uses no grouping.
 */
namespace LiveAudioServer
{
    using PRIRORA.AssignerLib;
    using PRIRORA.AudioServer;
    using PRIRORA.AudioServer.GPIOLogic;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

	public sealed class VectorInfoDriveConverter : LocalGpioLinkGenericFuncion
	{
		private static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.False;


		public VectorInfoDriveConverter(
			int analogueNumber, bool isValid, ushort gpioNumber)
			: base(
				defaultValue, new NetworkFunctionId(
											"FaderMute",
											AssignerRegularity.Analogue,
											analogueNumber,
											0,
											AssignerFunctionLocation.LocalOwner),
				gpioNumber)
		{
			SwitchGenericAssignerFunction switchGenericAssignerFunction =
				new SwitchGenericAssignerFunction(
					"SoloGpiMuteLink",
					AssignerRegularity.Analogue,
					analogueNumber,
					0,
					new[] { "GLNK", "Link to GPI " + gpioNumber },
					this);
			// SetFunctions ties together the assigner switch, showfile storage and the no-grouping
			// policy, so the switch built above must exist before this call.
			SetFunctions(switchGenericAssignerFunction, new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.GenericFunction), new NoGenericGrouping(this));
			// An invalid link is still created and registered; only its assigner switch is marked
			// invalid.
			if (!isValid)
			{
				switchGenericAssignerFunction.SetValidity(false);
			}
		}
	}
}
