/*
 * Accepts routing configuration values as input, raises RoutingConfigReceived with each one and
 * then forwards it to the displays.
 */
using System;

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.NetworkClient;

namespace Routing.NetworkClient
{
	internal sealed class RoutingConfigAssignerFunction : AssignerFunction
	{
		#region Events

		public event EventHandler<RoutingConfigValueEventArgs> RoutingConfigReceived;

		#endregion

		#region Initialisation

		public RoutingConfigAssignerFunction(string name)
			: base(name, AssignerRegularity.Manual, 0, 0, DisplayAs.Route | DisplayAs.Patch, null,
			       InputValidity.Valid, OutputValidity.Valid, DisplayUnits.NoUnits, LedColourType.Colour, true)
		{
		}

		#endregion

		#region Input Handling

		protected override void Input(ValueEventArgs e)
		{
			// Any other argument type throws ArgumentException; event handlers run before the
			// displays receive the value, so a throwing handler stops the display update.
			var args = e as RoutingConfigValueEventArgs;
			if (args == null)
			    throw new ArgumentException("Expected RoutingConfigValueEventArgs args", "e");
			OnRoutingConfigReceived(args);
			SendToDisplays(args);
		}

		#endregion

		#region Event Raising

		private void OnRoutingConfigReceived(RoutingConfigValueEventArgs args)
		{
			// Copied to a local so a handler removed between the null check and the call cannot
			// cause a call on null.
			var handler = RoutingConfigReceived;
			if (handler != null)
				handler(this, args);
		}

		#endregion
	}
}
