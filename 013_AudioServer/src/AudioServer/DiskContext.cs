using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	/// <summary>
	/// An automix member's slave depth display (MenuSettings' "AutoMixMemberSlaveDepth"), written
	/// from its callers: the group's depth knob (BitmapToken) joins it, hands it its controls'
	/// prepare data (JoinFunction) and values (SendToDisplays), and takes the values this
	/// display's own controls send (firstValues) on to the knob.
	/// </summary>
	internal class DiskContext : DisableableAssignerFunction
	{
		private PrepareEventArgs joinedPrepareData;

		public event Action<ValueEventArgs> firstValues;

		public DiskContext(string name, AssignerRegularity regularity, int regular, int index)
			: base(name, regularity, regular, index, DisplayAs.DisplayAsNothing, null, InputValidity.InputValid, OutputValidity.OutputInvalid)
		{
		}

		/// <summary>
		/// Takes the prepare data of the knob's controls and prepares this display's controls with it.
		/// </summary>
		public void JoinFunction(PrepareEventArgs prepareData)
		{
			joinedPrepareData = prepareData;
			PrepareData = (PrepareEventArgs)prepareData.Clone();
			PrepareAllControls(PrepareDisplayAction.DontCallDisplay);
		}

		protected override void CollatePrepareData()
		{
			if (joinedPrepareData != null)
				PrepareData = (PrepareEventArgs)joinedPrepareData.Clone();
			else
				base.CollatePrepareData();
		}

		protected override void Input(ValueEventArgs e)
		{
			firstValues?.Invoke(e);
		}
	}
}
