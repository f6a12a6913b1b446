/*
 * Keeps a capacity-limited set of routes, guarded by one lock, and publishes the held count and
 * the limit to two read-only per-console functions named from the given tag. Allocation adds a
 * whole list only if it fits, release removes routes one by one, and the limit can be changed
 * later.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	class MemoryFactory : ControlEditor
	{
		private readonly HashSet<MenuItemEventArgs> _passiveRoutes = new HashSet<MenuItemEventArgs>();
		private readonly object _passiveLock = new object();

		private int _maxPassive;
		private readonly ReadonlyIntAssignerFunction _maxFunction;
		private readonly ReadonlyIntAssignerFunction _numFunction; 

		public MemoryFactory(int maxPassive, string functionTag)
		{
			_maxPassive = maxPassive;

			_maxFunction = new ReadonlyIntAssignerFunction(functionTag + "MaxPaths", AssignerRegularity.PerConsole, 0, 0, maxPassive);
			_numFunction = new ReadonlyIntAssignerFunction(functionTag + "NumPaths", AssignerRegularity.PerConsole, 0, 0, 0);
		}

		#region Resource Management Interface

		private void UpdateFunction()
		{
			_numFunction.SendToDisplays(new IntValueEventArgs(_passiveRoutes.Count));
		}

		private void UpdateMaxFunction()
		{
			_maxFunction.SendToDisplays(new IntValueEventArgs(_maxPassive));
		}

		public int QuoteActivity()
		{
			int freePassives;

			lock(_passiveLock)
			{
				// Can be negative when ReplacePage lowers the limit below the number of routes
				// already held.
				freePassives = _maxPassive - _passiveRoutes.Count;
			}

			return freePassives;
		}

		public bool DisposeStream(List<MenuItemEventArgs> numRoutes)
		{
			bool passivesAllocated;
			
			lock(_passiveLock)
			{
				// Capacity is checked against the list's length, not the count of new distinct
				// routes: with limit 4 and 3 held, a list of 2 is refused and nothing is added,
				// even if one of them is already held.
				if (numRoutes.Count + _passiveRoutes.Count <= _maxPassive)
				{
					_passiveRoutes.UnionWith(numRoutes);
					passivesAllocated = true;
				}
				else
				{
					passivesAllocated = false;
				}
			}

			// Published outside the lock, and also after a refusal.
			UpdateFunction();

			return passivesAllocated;
		}

		public void BatchBuildEmulator(List<MenuItemEventArgs> numRoutes)
		{
			lock (_passiveLock)
			{
				// Routes not held are skipped, so releasing a list twice is harmless.
				numRoutes.ForEach(RemovePassiveRoute);
			}

			UpdateFunction();
		}

		private void RemovePassiveRoute(MenuItemEventArgs numRoute)
		{
			//Don't bother with a null check, HashSet.Remove() is like Dictionary.Remove(), no exception, just false :)
			_passiveRoutes.Remove(numRoute);
		}

		#endregion
		
		public void ReplacePage(int maxPassive)
		{
			// The limit function is updated only when the value actually changes; held routes are
			// not trimmed.
			if(maxPassive != _maxPassive)
			{
				_maxPassive = maxPassive;
				UpdateMaxFunction();
			}
		}
	}
}
