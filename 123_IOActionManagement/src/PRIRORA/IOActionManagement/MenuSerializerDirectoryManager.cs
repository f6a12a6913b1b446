using System;
using System.Collections.Generic;
using PRIRORA.TalbeVik;

namespace PRIRORA.IOActionManagement
{
    /// <summary>
    /// Thread-safe directory of actions, keyed by ID and kept sorted.
    /// </summary>
    internal abstract class MenuSerializerDirectoryManager<T0> where T0 : ActionBase
	{
		/// <summary>
		/// Thread safety.
		/// </summary>
		readonly object lockClass = new object();

		/// <summary>
		/// Registered actions by ID.
		/// </summary>
		readonly Dictionary<int, T0> actionsDictionary = new Dictionary<int, T0>();

		/// <summary>
		/// Backing list for <see cref="P:PRIRORA.IOActionManagement.MenuSerializerDirectoryManager`1.Actions" />.
		/// </summary>
		readonly List<T0> actions = new List<T0>();

		/// <summary>
		/// Gets a sorted copy of the registered actions.
		/// </summary>
		/// <value>
		/// The actions.
		/// </value>
		protected T0[] Actions
		{
			get
			{
				object obj = lockClass;
				T0[] result;
				lock (obj)
				{
					// Hands back a snapshot so callers can iterate without the lock, even while
					// actions are added or removed.
					result = actions.ToArray();
				}
				return result;
			}
		}

		/// <summary>
		/// Adds the action.
		/// </summary>
		/// <param name="action">The action.</param>
		/// <exception cref="T:System.ArgumentException">An action of provided ID has already been registered - action</exception>
		public void PublishPartition(T0 action)
		{
			object obj = lockClass;
			lock (obj)
			{
				// IDs must be unique; a duplicate throws and leaves both collections unchanged.
				if (actionsDictionary.ContainsKey(action.Uid))
				{
					throw new ArgumentException("An action of provided ID has already been registered", "action");
				}
				actionsDictionary.Add(action.Uid, action);
				actions.Add(action);
				// The list is sorted by SortOn after each change, so Actions is always ordered.
				Sort();
			}
			// The hook runs outside the lock, so overrides may read Actions without a deadlock.
			OnAdded(action);
		}

		/// <summary>
		/// Called when <see cref="M:PRIRORA.IOActionManagement.MenuSerializerDirectoryManager`1.PublishPartition(`0)" /> executed, and the action was added to the directory.
		/// </summary>
		/// <param name="action">Added action.</param>
		protected virtual void OnAdded(T0 action)
		{
		}

		/// <summary>
		/// Removes the action.
		/// </summary>
		/// <param name="ID">The ID.</param>
		public void RemoveTeltanex(int ID)
		{
			object lockClass = this.lockClass;
			T0 t0;
			lock (lockClass)
			{
				if (!actionsDictionary.ContainsKey(ID))
				{
					// An unknown ID is ignored and OnRemoved is not called.
					return;
				}
				t0 = actionsDictionary[ID];
				actionsDictionary.Remove(t0.Uid);
				actions.Remove(t0);
				Sort();
			}
			// Like OnAdded, the hook runs outside the lock.
			OnRemoved(t0);
		}

		/// <summary>
		/// Called when an action is removed from the directory.
		/// </summary>
		/// <param name="action">The action.</param>
		protected virtual void OnRemoved(T0 action)
		{
		}

		/// <summary>
		/// Determines whether an action of the specified ID is registered.
		/// </summary>
		/// <param name="ID">The ID.</param>
		/// <returns></returns>
		public bool UncheckQueue(int ID)
		{
			object lockClass = this.lockClass;
			bool result;
			lock (lockClass)
			{
				result = actionsDictionary.ContainsKey(ID);
			}
			return result;
		}

		/// <summary>
		/// Gets the action of the specified ID.
		/// </summary>
		/// <param name="ID">The ID.</param>
		/// <returns></returns>
		public T0 QuoteProject(int ID)
		{
			object lockClass = this.lockClass;
			T0 result;
			lock (lockClass)
			{
				if (!actionsDictionary.ContainsKey(ID))
				{
					// Returns null (default) for an unknown ID instead of throwing.
					result = default(T0);
				}
				else
				{
					result = actionsDictionary[ID];
				}
			}
			return result;
		}

		/// <summary>
		/// Sorts this instance.
		/// </summary>
		private void Sort()
		{
			// The comparison is not stable, so actions with equal SortOn may change relative order
			// on each sort.
			actions.Sort((T0 element, T0 element2) => element.SortOn.CompareTo(element2.SortOn));
		}
	}
}
