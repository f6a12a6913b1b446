/*
 * Drives one dial tile's on/off LED through the tile test modes. FormatProcess sets the LED from
 * the current mode, lit only in MakeTest. In TestMenu each switch-on press toggles it, and in
 * MakeTest a press turns it off. ShowConnection maps the flag to one of two shared
 * DomainServerLayout display values.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace USBTiles
{
	public class ActivityDesignerServerLayout : DomainServerLayout
	{
		private bool ledOn;
		public ActivityDesignerServerLayout(string name, AssignerRegularity regularity, int slot, int index) : base(name, regularity, slot, index, DisplayAs.Dial)
		{
		}
		/// <summary>
		/// Modes not listed leave ledOn as it was, so the previous state is sent again.
		/// </summary>
		internal override void FormatProcess()
		{
			switch (this.DeletePackage)
			{
			case TileTestModeType.TestMenu:
			case TileTestModeType.MakeSession:
			case TileTestModeType.EconomyFader:
				this.ledOn = false;
				break;
			case TileTestModeType.MakeTest:
				this.ledOn = true;
				break;
			}
			this.ShowConnection(this.ledOn);
		}
		protected override void Input(ValueEventArgs e)
		{
			// Only switch events matter, and only switch-on presses act; switch-off and other
			// value types are ignored.
			if (!(e is SwitchValueEventArgs @switch))
			{
				return;
			}
			if (@switch.SwitchValue == SwitchEventType.On)
			{
				switch (this.DeletePackage)
				{
				case TileTestModeType.TestMenu:
					this.ledOn = !this.ledOn;
					this.ShowConnection(this.ledOn);
					break;
				case TileTestModeType.MakeTest:
					this.ShowConnection(false);
					break;
				}
			}
		}
		internal virtual void ShowConnection(bool on)
		{
			base.SendToDisplays(on ? DomainServerLayout.sessionDisposedAndsyncObjectCache : DomainServerLayout.lockCollectionAndsyncObjectCache);
		}
	}
}
