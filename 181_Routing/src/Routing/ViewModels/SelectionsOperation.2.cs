/*
 * Records one change to the selection in one of several indexed lists: the items added, the items
 * removed, and whether that amounts to a real change. Neighbouring lists come from the creating
 * factory's lookup delegate, with the parent at the index minus one and the child at the index
 * plus one. Lists are looked up afresh on every read. Disposal clears the stored lists and the
 * factory, so members that read them fail afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;

namespace Routing.ViewModels
{
    internal sealed class SelectionsOperation<T> : DisposableObject
    {
        private readonly int indexOfTargetList;
        private SelectionsOperationFactory<T> factory;

        private IList<T> added;
        private IList<T> removed;
        private bool representsAnyChange;

        internal SelectionsOperation(int indexOfTargetList, IList<T> added, 
            IList<T> removed, SelectionsOperationFactory<T> factory)
        {
            this.indexOfTargetList = indexOfTargetList;
            this.added = added;
            this.removed = removed;
            this.factory = factory;

            // Both lists must be non-null because their counts are read here. Removals with no
            // additions count as no change, so added=[] and removed=[a] gives false.
            if (added.Count == 0 && removed.Count > 0)
            {
                RepresentsAnyChange = false;
            }
            else if (added.Count == removed.Count)
            {
                // With equal counts, there is no change when every added item is also among the
                // removed ones: added=[a,b] with removed=[b,a] gives false, and added=[a] with
                // removed=[b] gives true.
                if (added.Count == 0 || added.All(removed.Contains))
                {
                    RepresentsAnyChange = false;
                }
                else
                {
                    RepresentsAnyChange = true;
                }
            }
            else
            {
                RepresentsAnyChange = true;
            }
        }

        public bool RepresentsAnyChange
        {
            get { return representsAnyChange; }
            private set { representsAnyChange = value; }
        }

        public T MostRecentSelection
        {
            get
            {
                // The last added item counts as the most recent one; default(T) is returned when
                // nothing was added.
                return (added.Count > 0) ? added[added.Count - 1] : default(T);
            }
        }

        public int IndexOfTargetList
        {
            get { return indexOfTargetList; }
        }

        public IList<T> TargetList
        {
            get { return factory.GetListByIndex(indexOfTargetList); }
        }

        public bool TargetListIsValid
        {
            get
            {
                IList<T> aggregateList = TargetList;
                return aggregateList != null && aggregateList.Count > 0;
            }
        }

        public bool TargetListHasParent
        {
            get { return indexOfTargetList != 0; }
        }

        public int IndexOfParentList
        {
            get
            {
                // Index 0 is the top list, so asking for its parent throws.
                if (!TargetListHasParent) throw new InvalidOperationException();
                return IndexOfTargetList - 1;
            }
        }

        public IList<T> ParentList
        {
            get { return TargetListHasParent ? factory.GetListByIndex(IndexOfParentList) : null; }
        }

        public bool TargetListHasChild
        {
            // The list at the factory's maximum index has no child.
            get { return indexOfTargetList != factory.MaxListIndex; }
        }

        public int IndexOfChildList
        {
            get
            {
                if (!TargetListHasChild) throw new InvalidOperationException();
                return IndexOfTargetList + 1;
            }
        }

        public IList<T> ChildList
        {
            get { return TargetListHasChild ? factory.GetListByIndex(IndexOfChildList) : null; }
        }

        public bool WasAdded(T item)
        {
            return added.Contains(item);
        }

        public bool WasRemoved(T item)
        {
            return removed.Contains(item);
        }

        public override string ToString()
        {
            return string.Format("listIndex={0}, added={1}, removed={2})", IndexOfTargetList,
                added.AsString(false, true, " "), removed.AsString(false, true, " "));
        }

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
                // The finally block makes base disposal run whatever happens in the clearing step.
                base.Dispose(canDisposeManagedResources);
            }
        }
    }
}
