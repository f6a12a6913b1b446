using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	/// <summary>
	/// The assigner function of the d&amp;b Soundscape sound object name (<see cref="SoundObjectNameFunction"/>): text typed in
	/// becomes the user's name, empty text returns to the unedited name, which shows the name made from the OSC channel.
	/// </summary>
	internal class MethodTree : GenericAssignerFunction
	{
		private readonly SoundObjectNameFunction owner;

		public MethodTree(string name, AssignerRegularity regularity, int regular, int index, string[] legends, SoundObjectNameFunction owner)
			: base(name, regularity, regular, index, DisplayAs.DisplayAsString, legends, owner, DisplayUnits.DisplayUnitsUnknown)
		{
			this.owner = owner;
		}

		public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawInputVal, out bool ignoreAction)
		{
			if (linkedRawInputVal is TextValueEventArgs textVal)
			{
				ignoreAction = false;
				return string.IsNullOrEmpty(textVal.TxtValue)
					? SoundObjectNameFunction.DefaultValue
					: new NameValueEventArgs(NameEditStatus.User, textVal.TxtValue);
			}

			ignoreAction = true;
			return currentDisplayValue;
		}

		public override ValueEventArgs ConvertToOutput(ValueEventArgs currentDisplayVal, ValueEventArgs currentUngroupedVal, ValueEventArgs currentVal)
		{
			if (currentDisplayVal is NameValueEventArgs nameValue)
			{
				return new TextValueEventArgs(nameValue.LongNameEditStatus == NameEditStatus.Default ? owner.ChannelName : nameValue.LongName);
			}

			return new TextValueEventArgs(string.Empty);
		}
	}
}
