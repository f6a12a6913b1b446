/*
 * Drives an LED that reports power state: the base is built with the On value, and once shutdown
 * begins a handler sends a flashing yellow value to the displays.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using System;

namespace PRIRORA.RalneRen.PowerStatus
{
	public class PowerStatusAssignerFunction : ReadonlyLedAssignerFunction
	{
		private static readonly LedValueEventArgs s_poweredOnValue = LedValueEventArgs.On;
		private readonly LedValueEventArgs m_shuttingDownValue = LedValueEventArgs.Create(LedStatus.Flash, LedColourType.Yellow, LedColourType.NotSet);

		public PowerStatusAssignerFunction(string name, AssignerRegularity regularity, int regular, int index) : base(name, regularity, regular, index, s_poweredOnValue, null, LedColourType.NotSet)
		{
			// The subscription is made in the constructor, so each instance reacts when
			// LifetimeManagement raises OnBeginShutDown.
			LifetimeManagement.OnBeginShutDown += HandleBeginShutDown;
		}

		private void HandleBeginShutDown(object sender, EventArgs e)
		{
			SendToDisplays(m_shuttingDownValue);
		}
	}
}
