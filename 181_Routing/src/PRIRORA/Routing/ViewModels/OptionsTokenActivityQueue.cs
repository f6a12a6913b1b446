/*
 * Records one selection change on one list in a chain: which items were added, which were removed,
 * and whether that amounts to any change at all. The lists before and after it are reached only
 * through the owning factory's lookup, at the index minus one and plus one. Dispose drops the
 * lists and the factory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;



namespace PRIRORA.Routing.ViewModels
{
	internal sealed class OptionsTokenActivityQueue<T0> : DisposableObject
	{
		private readonly int indexOfTargetList;
		private ActivityFactoryActivityQueue<T0> factory;
		private IList<T0> added;
		private IList<T0> removed;
		private bool representsAnyChange;

		internal OptionsTokenActivityQueue(int indexOfTargetList, IList<T0> added, IList<T0> removed, ActivityFactoryActivityQueue<T0> factory)
		{
			this.indexOfTargetList = indexOfTargetList;
			this.added = added;
			this.removed = removed;
			this.factory = factory;

			// A change that only removes items counts as a change; adding exactly the items that
			// were removed, e.g. added {a} and removed {a}, counts as no change.
			if (added.Count == 0 && removed.Count > 0)
			{
				RepresentsAnyChange = true;
			}
			else if (added.Count == removed.Count && (added.Count == 0 || added.All(removed.Contains)))
			{
				RepresentsAnyChange = false;
			}
			else
			{
				RepresentsAnyChange = true;
			}
		}

		public bool RepresentsAnyChange
		{
			get => representsAnyChange;

			private set => representsAnyChange = value;
		}

		/// <summary>
		/// The item added last, or default(T0) when nothing was added, which is null for reference
		/// types.
		/// </summary>
		public T0 MostRecentSelection
		{
			get
			{
				if (added.Count <= 0)
				{
					return default(T0);
				}
				else
				{
					return added[added.Count - 1];
				}
			}
		}

		public int IndexOfTargetList => indexOfTargetList;

		/// <summary>
		/// Fetched through the lookup on every access, never cached.
		/// </summary>
		public IList<T0> TargetList => factory.GetListByIndex(indexOfTargetList);

		public bool TargetListIsValid
		{
			get
			{
				var targetList = TargetList;
				return targetList != null && targetList.Count > 0;
			}
		}

		/// <summary>
		/// Index 0 heads the chain; IndexOfParentList throws there while ParentList returns null.
		/// </summary>
		public bool TargetListHasParent => indexOfTargetList != 0;

		public int IndexOfParentList
		{
			get
			{
				if (!TargetListHasParent)
				{
					throw new InvalidOperationException();
				}
				return IndexOfTargetList - 1;
			}
		}

		public IList<T0> ParentList
		{
			get
			{
				if (!TargetListHasParent)
				{
					return null;
				}
				return factory.GetListByIndex(IndexOfParentList);
			}
		}

		/// <summary>
		/// The list at MaxListIndex ends the chain, so IndexOfChildList throws there and ChildList
		/// returns null.
		/// </summary>
		public bool TargetListHasChild => (indexOfTargetList != factory.MaxListIndex);

		public int IndexOfChildList
		{
			get
			{
				if (!TargetListHasChild)
				{
					throw new InvalidOperationException();
				}

				return IndexOfTargetList + 1;
			}
		}

		public IList<T0> ChildList
		{
			get
			{
				if (!TargetListHasChild)
				{
					return null;
				}
				return factory.GetListByIndex(IndexOfChildList);
			}
		}

		/// <summary>
		/// True when this change added e; the counterpart below checks the removed items.
		/// </summary>
		public bool AllocateStoreAndFindStore(T0 e)
		{
			return added.Contains(e);
		}

		public bool PublishAssemblyAndFindStore(T0 e)
		{
			return removed.Contains(e);
		}

		public override string ToString()
		{
			return string.Format(
				"listIndex={0}, added={1}, removed={2})", IndexOfTargetList, EnumerableExtensions.AsString(added, false, true),
				EnumerableExtensions.AsString(removed, false, true));
		}

		/// <summary>
		/// After disposal, any member that reads added, removed or factory throws
		/// NullReferenceException. The finally block makes the base disposal run even if clearing
		/// fails.
		/// </summary>
		protected override void Dispose(bool canDisposeManagedResources)
		{
			try
			{
				if (canDisposeManagedResources)
				{
					added = null;
					removed = null;
					factory = null;
				}
			}
			finally
			{
				base.Dispose(canDisposeManagedResources);
			}
		}
	}
}
