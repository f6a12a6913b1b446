/*
 * Drives an on/off LED from a switch source. ClearDrive accepts only switch input: it calls the
 * source's AllocateStream on either click-press event and passes the switch event through.
 * ReplaceAddin turns the linked value into the pressed or released LED status. Both statuses can
 * be changed later, and each change notifies the source through DisconnectMemory.
 */
namespace PRIRORA.GenericFunctionLib
{
	using PRIRORA.NetworkTypes;

	public class PathStreamRegistryTree : PathInfoRegistryTree
	{
		LedStatus onStatus;

		LedStatus offStatus;

		readonly PartitionLoaderRegistryTree switchSource;
		
		public PathStreamRegistryTree(FunctionId functionId, string[] labels, PartitionLoaderRegistryTree source, LedStatus pressedStatus = LedStatus.ColorOnBlinking, LedStatus releasedStatus = LedStatus.ColorOn)
			: base(functionId, DisplayAs.OnOffLED, labels, source, DisplayUnits.SpaceSeparated)
		{
			switchSource = source;
			onStatus = pressedStatus;
			offStatus = releasedStatus;
		}

		public override ValueEventArgs ClearDrive(ValueEventArgs currentValue, ValueEventArgs linkedValue, ValueEventArgs linkedRawInputVal, out bool rejected)
		{
			// Input that is not a switch returns a None switch value with rejected set to true.
			var switchValue = SwitchEventType.None;
			var switchArgs = linkedRawInputVal as SwitchValueEventArgs;
			if (switchArgs != null)
			{
				if (switchArgs.SwitchValue == SwitchEventType.ClickedPressed || switchArgs.SwitchValue == SwitchEventType.ClickPressedButtonId)
				{
					switchSource.AllocateStream();
				}

				switchValue = switchArgs.SwitchValue;
				rejected = false;
			}
			else
			{
				rejected = true;
			}

			return switchValue.ToSwitchValueEventArgs();
		}

		public override ValueEventArgs ReplaceAddin(ValueEventArgs currentValue, ValueEventArgs linkedValue, ValueEventArgs linkedRawInputVal)
		{
			// Only ClickedPressed selects onStatus. For example, ClickPressedButtonId triggers
			// AllocateStream in ClearDrive but still shows offStatus here.
			LedStatus status = linkedValue is SwitchValueEventArgs switchArgs && switchArgs.SwitchValue == SwitchEventType.ClickedPressed ? onStatus : offStatus;
			return new LedValueEventArgs(status);
		}
				
		public void ConnectAspectAndTestStream(LedStatus status)
		{
			onStatus = status;
			OpenToolbarAndTestStream.DisconnectMemory();
		}

		public void NavigateEditorAndTestStream(LedStatus status)
		{
			offStatus = status;
			OpenToolbarAndTestStream.DisconnectMemory();
		}

		protected override void OnInputValidityChanged(InputValidity newInputValidity)
		{
			// When input validity becomes Changed, a Release event is pushed into the source.
			if (newInputValidity == InputValidity.Changed)
			{
				OpenToolbarAndTestStream.ProcessForm(SwitchValueEventArgs.Release, false);
			}
		}
	}
}
