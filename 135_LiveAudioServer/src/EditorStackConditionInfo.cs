/*
 * Creates a mute link and a dim link for each group number in the Group regularity range, each
 * tied to its own GPIO number. Broadcast-solo-mode changes switch all of the links on or off
 * together.
 */
namespace LiveAudioServer
{
	using System;
	using System.Collections.Generic;

	using PRIRORA.AudioServer.CentreSectionLib;
	using PRIRORA.AudioServer.GPIOLogic;

	using PRIRORA.NetworkTypes;

	public class EditorStackConditionInfo
	{
		private readonly List<LocalGpioLinkGenericFuncion> links = new List<LocalGpioLinkGenericFuncion>();

		public EditorStackConditionInfo(bool linkEnabled)
		{
			for (var i = AssignerRegularityHelper.Min(AssignerRegularity.Group);
				i <= AssignerRegularityHelper.Max(AssignerRegularity.Group);
				i++)
			{
				// Group i uses GPIO 2i for mute and 2i-1 for dim, so group 3 gets GPIOs 6 and 5.
				this.links.Add(new PluginTreeConditionInfo(i, linkEnabled, (ushort)(i * 2)));
				this.links.Add(new ServerResolverConditionInfo(i, linkEnabled, (ushort)((i * 2) - 1)));
			}
		}

		public void DisconnectNetwork(object sender, EventArgs e)
		{
			// Any other event-args type is ignored and the links are left as they are.
			if (!(e is BroadcastSoloModeFunction.BroadcastSoloModeChangedEventArgs args))
				return;

			foreach (var link in this.links)
				link.Enable(args.InBroadcastSoloMode);
		}
	}
}
