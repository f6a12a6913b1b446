/*
 * Stores actions by id in a dictionary and, in parallel, in a list kept sorted by SortOn, both
 * guarded by one lock. Add and remove re-sort the list and then call an overridable hook outside
 * the lock.
 */
using System;
using System.Collections.Generic;
using PRIRORA.TalbeVik;

namespace IOActionManagement
{
	internal abstract class PluginHelper<TAction> where TAction : ActionBase
	{
		#region Private

		readonly object syncRootCollections = new object();

		readonly Dictionary<int, TAction>
			actionsById = new Dictionary<int, TAction>();

		readonly List<TAction> sortedActions = new List<TAction>();

		/// <summary>
		/// Built on first use and shared by every store of the same action type.
		/// </summary>
		static Comparison<TAction> sortComparison;

		#endregion Private

		protected PluginHelper()
		{
		}

		/// <summary>
		/// Returns a copy, so callers can iterate it while other threads add or remove.
		/// </summary>
		protected TAction[] SortVector
		{
			get
			{
				lock (syncRootCollections)
					return sortedActions.ToArray();
			}
		}

		public void ClearPlugin(TAction action)
		{
			lock (syncRootCollections)
			{
				// A duplicate id throws and leaves both collections unchanged.
				if (actionsById.ContainsKey(action.Uid))
					throw new ArgumentException("An action of provided ID has already been registered", "action");
				actionsById.Add(action.Uid, action);
				sortedActions.Add(action);
				sortedActions.Sort(sortComparison ?? (sortComparison = ((x, y) => x.SortOn.CompareTo(y.SortOn))));
			}

			SaveStub(action);
		}

		protected virtual void SaveStub(TAction action)
		{
		}

		public void QuoteStub(int actionId)
		{
			TAction action;
			lock (syncRootCollections)
			{
				// An unknown id returns quietly and skips the hook.
				if (!actionsById.ContainsKey(actionId)) return;
				action = actionsById[actionId];
				actionsById.Remove(action.Uid);
				sortedActions.Remove(action);
				sortedActions.Sort(sortComparison ?? (sortComparison = ((x, y) => x.SortOn.CompareTo(y.SortOn))));
			}

			ReplaceToolbar(action);
		}

		protected virtual void ReplaceToolbar(TAction action)
		{
		}

		public bool ExtractTextFile(int actionId)
		{
			lock (syncRootCollections)
				return actionsById.ContainsKey(actionId);
		}

		public TAction SelectIcon(int actionId)
		{
			lock (syncRootCollections)
				return !actionsById.ContainsKey(actionId) ? null : actionsById[actionId];
		}
	}
}
