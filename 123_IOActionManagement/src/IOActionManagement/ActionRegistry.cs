namespace IOActionManagement {
	using System;
	using System.Linq;
	using System.Collections.Generic;
	
	using PRIRORA.TalbeVik;
	using PRIRORA.TalbeVik.InputActionLib;

	/// <summary>
	/// This class implements a host object for use with actions.
	/// </summary>
	///
	/// <remarks>This class is an abstract base class and so can't be instantiated.</remarks>
	internal abstract class ActionRegistry<TAction> where TAction : ActionBase {
		
		/// <summary>
		/// Guards both collections so the Uid map and the sorted list stay in step.
		/// </summary>
		private readonly Object syncRoot = new object();
		private readonly Dictionary<int, TAction> actionsById = new Dictionary<int, TAction>();
		private readonly List<TAction> sortedActions = new List<TAction>();

		protected ActionRegistry() : base() {
			return;
		}

		///<summary>
		///Gets list of all actions registered with this object
		///</summary>
		///
		///<remarks>Setting is not implemented.</remarks>
		protected TAction[] Actions {
			// Returns a snapshot copy in SortOn order, so callers can iterate without holding the
			// lock.
			get {
				lock (syncRoot) {
					return sortedActions.ToArray();
				}
			}
		}

		///<summary>
		///Adds an action to be processed/handled by this object.
		///</summary>
		///
		///<param name="action">The action to add</param>
		public void AddAction(TAction action) {
			lock (syncRoot) {
				// Uids must be unique; a duplicate throws and leaves both collections unchanged.
				if (actionsById.ContainsKey(action.Uid)) {
					throw new ArgumentException("An action of provided ID has already been registered", "action");
				}

				actionsById.Add(action.Uid, action);
				sortedActions.Add(action);
				SortActions();
			}

			// Called outside the lock so overrides can take their own locks or read Actions
			// without nesting under syncRoot.
			OnActionAdded(action);
			
			return;
		}

		protected virtual void OnActionAdded(TAction action) {
			return;
		}

		///<summary>
		///Removes the action referenced by the ID.  Does not free any resources used by the removed action.
		///</summary>
		///
		///<param name="id">ID of stored action</param>
		public void RemoveAction(int id) {
			TAction action;

			lock (syncRoot) {
				// Removing an unknown id is a silent no-op and raises no OnActionRemoved.
				if (!actionsById.ContainsKey(id)) {
					//already removed
					return;
				}

				action = actionsById[id];
				actionsById.Remove(action.Uid);
				sortedActions.Remove(action);
				SortActions();
			}

			// Runs after the lock is released, with the action already gone from Actions.
			OnActionRemoved(action);

			return;
		}

		protected virtual void OnActionRemoved(TAction action) {
			return;
		}

		public bool ContainsAction(int id) {
			lock (syncRoot) {
				return actionsById.ContainsKey(id);
			}
		}

		public TAction GetAction(int id) {
			lock (syncRoot) {
				// Returns null rather than throwing when the id is not registered.
				return !actionsById.ContainsKey(id)
					? null
					: actionsById[id];
			}
		}

		private void SortActions() {
			sortedActions.Sort(CompareBySortOrder);
		}

		/// <summary>
		/// List.Sort is not stable, so actions with equal SortOn may come out in any order.
		/// </summary>
		private int CompareBySortOrder(TAction first, TAction second) {
			return first.SortOn.CompareTo(second.SortOn);
		}
	}
}
