/*
 * A DAC gain function: when told to update hardware, it copies its current real value into a
 * settings object as the gain and applies that same object to every DAC the helper returns for the
 * card.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RouterCard;
using PRIRORA.RouterCard.GenericControl.Functions;
using IOCard;

namespace LocalIO
{
	internal sealed class MenuSiteServerLayout : MultiDacGainFunction
	{
		private readonly Card041 card;

		public MenuSiteServerLayout(Card041 card, int index)
			: base("DacGain", AssignerRegularity.Blackout, index, 0)
		{
			this.card = card;
		}

		protected override void UpdateHardware()
		{
			var settings = new DacSettings { Gain = base.FreeXmlFile.RealValue };

			foreach (var dac in DockingPaneQueueServerLayout.AttachNode(card))
			{
				dac.BuildContext(settings);
			}
		}
	}
}
