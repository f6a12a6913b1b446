/*
 * Keeps actions keyed by Uid in a dictionary, plus a list of the same actions kept sorted by
 * SortOn. Adds and removes change both collections under one lock and re-sort the list. They then
 * call an overridable hook outside the lock, while lookups and the sorted snapshot read under the
 * same lock.
 */
using System;
using System.Collections.Generic;
using PRIRORA.TalbeVik;
namespace IOActionManagement
{
	// Manages adding and removing IOActions to each specific collection
	internal abstract class BuilderOptionsConditionInfo<TAction> where TAction : ActionBase
	{


		protected BuilderOptionsConditionInfo()
		{
			sortedActions = new List<TAction>();
		}


		/// <summary>
		/// A duplicate Uid throws before either collection changes, so the dictionary and the list
		/// stay in step.
		/// </summary>
		public void CloseAspect(TAction action)
		{
			lock (this.syncRoot)
			{
				//This collection maintains uniqueness based on action ID
				if (actionsByUid.ContainsKey(action.Uid))
				{
					throw new ArgumentException("An action of provided ID has already been registered", "action");
				}
				actionsByUid.Add(action.Uid, action);
				sortedActions.Add(action);
				SortActions();
			}
			// Called after the lock is released, so overrides run without syncRoot held.
			OnActionAdded(action);
		}


		protected virtual void OnActionAdded(TAction action)
		{
		}


		public void GenerateContext(int uid)
		{
			TAction action;
			lock (this.syncRoot)
			{
				if (!actionsByUid.ContainsKey(uid))
				{
					// An unknown uid is ignored and OnActionRemoved is not called.
					return;
				}
				action = actionsByUid[uid];
				actionsByUid.Remove(action.Uid);
				sortedActions.Remove(action);
				SortActions();
			}
			OnActionRemoved(action);
		}


		protected virtual void OnActionRemoved(TAction action)
		{
		}


		public bool ListBuilder(int uid)
		{
			lock (this.syncRoot)
			{
				return actionsByUid.ContainsKey(uid);
			}
		}


		public TAction ClosePage(int uid)
		{
			lock (this.syncRoot)
			{
				return actionsByUid.ContainsKey(uid) ? actionsByUid[uid] : default(TAction);
			}
		}


		protected TAction[] Actions
		{
			get
			{
				lock (syncRoot)
				{
					// Returns a copy, so callers can iterate while other threads add or remove
					// actions.
					return sortedActions.ToArray();
				}
			}
		}


		private void SortActions()
		{
			// List.Sort is not stable, so actions with equal SortOn may change relative order
			// after each add or remove.
			sortedActions.Sort(delegate(TAction first, TAction second)
			{
				return first.SortOn.CompareTo(second.SortOn);
			});
		}


		private readonly object syncRoot = new object();
		private readonly Dictionary<int, TAction> actionsByUid = new Dictionary<int, TAction>();
		private readonly List<TAction> sortedActions;
	}
}
