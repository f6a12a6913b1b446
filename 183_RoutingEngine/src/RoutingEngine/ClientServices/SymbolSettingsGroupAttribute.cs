/*
 * Contract used by Dispatch: AttachConnection selects the event type, DeployControl handles a run,
 * and ClearServer decides skipping after scheduling.
 */
using System;
using System.Collections.Generic;
using PRIRORA.RoutingEngine.ClientServices.Querying.Sessions;


namespace RoutingEngine.ClientServices
{
	internal abstract class SymbolSettingsGroupAttribute
	{
		public abstract bool AttachConnection(Type eventType);

		public abstract bool ClearServer { get; }

		public abstract bool DeployControl(IEnumerable<object> items, QuerySession session);
	}
}
