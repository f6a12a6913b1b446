/*
 * A switch function whose on or off state stands for being the selected path. State changes go
 * through the shared DatabaseFactory so that only one function is selected at a time. Input turns
 * switch events into a requested state, and RemoveOutline asks the factory through ExitActivator
 * before storing it. The AddDevice setter stores the state and sends the matching LED value to
 * displays.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
	public class EditorSettings : AssignerFunction
	{
		private readonly DatabaseFactory selectFactory;

		private bool selected;

		/// <summary>
		/// The base always receives display id 0 whatever displayId is, and displayed only picks
		/// the starting LED value.
		/// </summary>
		public EditorSettings(string name, AssignerRegularity regularity, int regular, int displayId, DatabaseFactory databaseSingleton, bool displayed = false, LedColourType colourType = 0) : base(name, regularity, regular, 0, DisplayAs.Switch, (!displayed) ? LedValueEventArgs.Off : LedValueEventArgs.On, InputValidity.RegulatedName, OutputValidity.RegulatedName, DisplayUnits.AssignedId, colourType, true)
		{
			this.selectFactory = databaseSingleton;
			this.selected = false;
			base.AddLegends(new string[]
			{
				"Sel",
				"Select"
			});
		}

		protected override void Input(ValueEventArgs val)
		{
			SwitchValueEventArgs switchValue = val as SwitchValueEventArgs;
			if (switchValue == null)
			{
				return;
			}
			switch (switchValue.SwitchValue)
			{
			case SwitchEventType.pressed:
				// A press toggles the state: with AddDevice true it requests false, and with it
				// false it requests true.
				this.RemoveOutline(!this.AddDevice);
				break;
			case SwitchEventType.locked:
				this.RemoveOutline(true);
				break;
			case SwitchEventType.unlocked:
				this.RemoveOutline(false);
				break;
			}
			// A switch value that is also a tile switch value is passed to the factory after the
			// state change.
			TileSwitchValueEventArgs tileSwitchValue = val as TileSwitchValueEventArgs;
			if (tileSwitchValue == null)
			{
				return;
			}
			this.selectFactory.SortReference(tileSwitchValue);
		}

		public bool RemoveOutline(bool value)
		{
			// When the state is already the requested one, the factory is not called and the
			// result is false.
			if (this.AddDevice == value)
			{
				return false;
			}
			if (this.selectFactory.ExitActivator(this, value))
			{
				this.AddDevice = value;
				return true;
			}
			return false;
		}

		public bool AddDevice
		{
			get
			{
				return this.selected;
			}
			set
			{
				if (value == this.selected)
				{
					return;
				}
				this.selected = value;
				base.SendToDisplays(value ? LedValueEventArgs.On : LedValueEventArgs.Off, true);
			}
		}
	}
}
