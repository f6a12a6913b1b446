/*
 * Runs a dial tile with extra touch and switch events. In TestMenu the dial position picks one of
 * three LED colours to show while the dial is touched and the switch is up. Releasing the touch
 * restores the on/off LED. A switch press toggles that LED in TestMenu or clears it in MakeTest.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace USBTiles
{
	public class GroupTokenServerLayout : DomainServerLayout
	{
		/// <summary>
		/// One LED value per wheel position, indexed directly by wheelPosition.
		/// </summary>
		private static readonly ValueEventArgs[] wheelLeds = new ValueEventArgs[]
		{
			new LedValueEventArgs(LedStatus.Inhibited, LedColourType.Yellow, LedColourType.Off),
			new LedValueEventArgs(LedStatus.Inhibited, LedColourType.Red, LedColourType.Off),
			new LedValueEventArgs(LedStatus.Inhibited, LedColourType.Green, LedColourType.Off)
		};
		/// <summary>
		/// Gives 3 - 0.01 = 2.99, so truncating an in-range value yields only 0, 1 or 2, which are
		/// the valid wheelLeds indices.
		/// </summary>
		private static readonly double wheelMax = (double)GroupTokenServerLayout.wheelLeds.Length - 0.01;
		private int wheelPosition;
		private bool touched;
		private bool switchPressed;
		private bool ledOn;
		public GroupTokenServerLayout(string name, AssignerRegularity regularity, int slot, int index) : base(name, regularity, slot, index, DisplayAs.Dial)
		{
			// The touch and switch functions report through these callbacks; they are not stored
			// in fields here.
			new EventSwitchAssignerFunction(name + ".Touch", regularity, slot, index, new System.Action<EventSwitchAssignerFunction, SwitchValueEventArgs>(this.OnTouch));
			new EventSwitchAssignerFunction(name + ".Switch", regularity, slot, index, new System.Action<EventSwitchAssignerFunction, SwitchValueEventArgs>(this.OnSwitch));
		}
		internal override void FormatProcess()
		{
			switch (this.DeletePackage)
			{
			case TileTestModeType.TestMenu:
				this.ledOn = false;
				break;
			case TileTestModeType.MakeTest:
				this.ledOn = true;
				break;
			}
			this.ShowLed(this.ledOn);
			// The position is reset without redrawing, so the LED keeps its on/off state until the
			// dial moves while touched.
			this.wheelPosition = 0;
		}
		protected override void Input(ValueEventArgs e)
		{
			if (!(e is RealValueEventArgs real))
			{
				return;
			}
			this.UpdatePosition(real);
			base.SendToDisplays(real);
		}
		private void UpdatePosition(RealValueEventArgs value)
		{
			if (this.DeletePackage != TileTestModeType.TestMenu)
			{
				return;
			}
			// Truncates toward zero, so 1.7 selects position 1.
			int num = (int)value.RealValue;
			if (num == this.wheelPosition)
			{
				return;
			}
			this.wheelPosition = num;
			// The colour follows the wheel only while touched and while the switch is not held.
			if (this.touched && !this.switchPressed)
			{
				this.ShowWheelLed();
			}
		}
		private void OnTouch(EventSwitchAssignerFunction sender, SwitchValueEventArgs e)
		{
			if (this.DeletePackage != TileTestModeType.TestMenu)
			{
				return;
			}
			switch (e.SwitchValue)
			{
			case SwitchEventType.On:
				this.touched = true;
				this.ShowWheelLed();
				break;
			case SwitchEventType.Off:
				this.touched = false;
				// Releasing the touch returns to the on/off LED state.
				this.ShowLed(this.ledOn);
				break;
			}
		}
		private void OnSwitch(EventSwitchAssignerFunction sender, SwitchValueEventArgs e)
		{
			switch (e.SwitchValue)
			{
			case SwitchEventType.On:
				// switchPressed is tracked in every mode, but ledOn changes only in TestMenu.
				this.switchPressed = true;
				switch (this.DeletePackage)
				{
				case TileTestModeType.TestMenu:
					this.ledOn = !this.ledOn;
					this.ShowLed(this.ledOn);
					break;
				case TileTestModeType.MakeTest:
					this.ShowLed(false);
					break;
				}
				break;
			case SwitchEventType.Off:
				this.switchPressed = false;
				break;
			}
		}
		private void ShowLed(bool on)
		{
			base.SendToDisplays(on ? DomainServerLayout.sessionDisposedAndsyncObjectCache : DomainServerLayout.lockCollectionAndsyncObjectCache);
		}
		private void ShowWheelLed()
		{
			base.SendToDisplays(GroupTokenServerLayout.wheelLeds[this.wheelPosition]);
		}
		protected override void CollatePrepareData()
		{
			if (base.PrepareData == null)
			{
				base.PrepareData = new RealPrepareEventArgs();
			}
			RealPrepareEventArgs realPrepareEventArgs = base.PrepareData as RealPrepareEventArgs;
			realPrepareEventArgs.TravelMin = (realPrepareEventArgs.ScaledMin = 0.0);
			realPrepareEventArgs.TravelMax = (realPrepareEventArgs.ScaledMax = GroupTokenServerLayout.wheelMax);
			base.CollatePrepareData();
		}
	}
}
