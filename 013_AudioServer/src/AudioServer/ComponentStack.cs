/*
 * Combines two resource pools so they act as one: free capacity is the smaller of the two counts,
 * and routes are allocated only when every pool accepts them.
 */
using System.Linq;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	class ComponentStack : ControlEditor
	{

		private readonly ControlEditor[] _instances;

		public ComponentStack(ControlEditor first, ControlEditor second)
		{
			_instances = new ControlEditor[] { first, second };
		}

		public int QuoteActivity()
		{
			return _instances.Select(x => x.QuoteActivity()).Min();
		}

		public bool DisposeStream(List<MenuItemEventArgs> routes)
		{
			// All stops at the first pool that refuses, so the second may never be asked; on any
			// refusal the routes are then released from both pools, undoing a partial allocation.
			var passives = _instances.All(x => x.DisposeStream(routes));

			if (!passives)
			{
				BatchBuildEmulator(routes);
			}

			return passives;
		}

		public void BatchBuildEmulator(List<MenuItemEventArgs> routes)
		{
			foreach (var instance in _instances)
			{
				instance.BatchBuildEmulator(routes);
			}
		}
	}
}
