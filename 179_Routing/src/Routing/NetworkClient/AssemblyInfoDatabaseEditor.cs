/*
 * Takes routing configuration values in as an assigner function. Each input must be a
 * RoutingConfigValueEventArgs, which is raised first to subscribers of managerHeaderAndfirstLog
 * and then passed on to the displays.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.NetworkClient;

namespace Routing.NetworkClient
{
	internal sealed class AssemblyInfoDatabaseEditor : AssignerFunction
	{
		public AssemblyInfoDatabaseEditor(string id)
			: base(id,
				AssignerRegularity.SingleEvents,
				0,
				0,
				DisplayAs.Slot,
				null,
				InputValidity.Function,
				OutputValidity.Slot,
				DisplayUnits.NumberNoPrefix,
				LedColourType.Event,
				true)
		{ }

		protected override void Input(ValueEventArgs e)
		{
			var args = e as RoutingConfigValueEventArgs;
			// Any other argument type throws, and it does so before subscribers or displays see
			// the value.
			if (args == null)
				throw new ArgumentException("Expected RoutingConfigValueEventArgs args", "e");
			OnRoutingConfigReceived(args);
			SendToDisplays(args);
		}

		public event EventHandler<RoutingConfigValueEventArgs> managerHeaderAndfirstLog;

		private void OnRoutingConfigReceived(RoutingConfigValueEventArgs args)
		{
			// Copying the delegate to a local means a subscriber detaching between the null check
			// and the call cannot cause a null invocation.
			EventHandler<RoutingConfigValueEventArgs> handler = managerHeaderAndfirstLog;
			if (handler != null)
				handler(this, args);
		}
	}
}
