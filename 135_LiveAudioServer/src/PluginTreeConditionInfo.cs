/*
 * Links one group's remote FaderMute function, which starts false, to a GPIO number. It attaches a
 * switch assigner function labelled with that GPIO number, showfile storage as a GPIO item, and no
 * grouping.
 */
namespace LiveAudioServer
{
	using PRIRORA.AssignerLib;
	using PRIRORA.AudioServer.GPIOLogic;
	using PRIRORA.GenericFunctionLib;
	using PRIRORA.NetworkTypes;

	public sealed class PluginTreeConditionInfo : LocalGpioLinkGenericFuncion
	{
		private static readonly BoolValueEventArgs InitialValue = BoolValueEventArgs.False;

		public PluginTreeConditionInfo(
			int groupNumber,
			bool linkEnabled,
			ushort gpioNumber)
			: base(
			InitialValue,
			new NetworkFunctionId(
				"FaderMute",
				AssignerRegularity.Group,
				groupNumber,
				0,
				AssignerFunctionLocation.Remote),
			gpioNumber)
		{
			SwitchGenericAssignerFunction assignerFunction;
			this.SetFunctions(
				assignerFunction = new SwitchGenericAssignerFunction(
					"SoloGpiMuteLink",
					AssignerRegularity.Group,
					groupNumber,
					0,
					new[] { "GLNK", "Link to GPI " + gpioNumber },
					this),
				new ShowfileStorageGenericStorage(
					this,
					GenericStorageProjectItemType.Gpio),
				new NoGenericGrouping(
					this));

			// With links disabled, the assigner function stays attached but is marked invalid.
			if (!linkEnabled)
				assignerFunction.SetValidity(false);
		}
	}
}
