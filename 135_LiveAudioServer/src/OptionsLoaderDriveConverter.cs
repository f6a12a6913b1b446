/*
 * Builds a mute link and a dim link for every analogue channel, keeps them in one list, and
 * switches all of them together when a broadcast-solo-mode change arrives through AddCommand.
 */
namespace LiveAudioServer
{
	using System;
	using System.Collections.Generic;

	using PRIRORA.AudioServer.CentreSectionLib;
	using PRIRORA.AudioServer.GPIOLogic;
	using PRIRORA.NetworkTypes;
	using PRIRORA.NetworkTypes.IODevice;

	public class OptionsLoaderDriveConverter
	{
		private readonly List<LocalGpioLinkGenericFuncion> gpioLinkFunctions = new List<LocalGpioLinkGenericFuncion>();


		public OptionsLoaderDriveConverter(bool gpioLinksValid)
		{
			// Each channel gets two adjacent GPIO numbers: mute takes 2n and dim takes 2n−1. For
			// example, channel 3 gets GPIO 6 for mute and GPIO 5 for dim.
			for (int specificAssignerRegularity = AssignerRegularityHelper.Min(AssignerRegularity.Analogue);
				specificAssignerRegularity <= AssignerRegularityHelper.Max(AssignerRegularity.Analogue);
				specificAssignerRegularity++)
			{
				gpioLinkFunctions.Add(
					new VectorInfoDriveConverter(
						specificAssignerRegularity, gpioLinksValid, (ushort)(specificAssignerRegularity * 2)));
				gpioLinkFunctions.Add(
					new ActivityOptionsDriveConverter(
						specificAssignerRegularity, gpioLinksValid, (ushort)(specificAssignerRegularity * 2 - 1)));
			}
		}


		/// <summary>
		/// Event arguments of any other type are ignored. For a solo-mode change, each link is
		/// passed the InBroadcastSoloMode flag through Enable.
		/// </summary>
		public void AddCommand(object sender, EventArgs e)
		{
			BroadcastSoloModeFunction.BroadcastSoloModeChangedEventArgs broadcastSoloModeChangedEventArgs =
				e as BroadcastSoloModeFunction.BroadcastSoloModeChangedEventArgs;
			if (broadcastSoloModeChangedEventArgs != null)
			{
				foreach (LocalGpioLinkGenericFuncion gpioLinkGenericFuncion in gpioLinkFunctions)
				{
					gpioLinkGenericFuncion.Enable(broadcastSoloModeChangedEventArgs.InBroadcastSoloMode);
				}
			}
		}
	}
}
