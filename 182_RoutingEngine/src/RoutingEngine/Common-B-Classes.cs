/*
 * Pairs an owner object with an Address as a value that compares by both parts, and wraps such a
 * pair so that PrintStub looks up the routes for the address and raises syncObjectCache with the
 * owner and those routes. DockingPaneStreamServerLayout stores an index and an activity value, and
 * its interface members return fixed results. Its disposal only forwards to the overridable
 * CopyBookmark.
 */
using System;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Two instances are equal when their owners are equal by object.Equals and their addresses are
    /// equal by Address.Equals; GetHashCode combines the same two parts.
    /// </summary>
    public class OutlineStackServerLayout<T> : IEquatable<OutlineStackServerLayout<T>>
        where T : class, FormSetServerLayout
    {
        private readonly T owner;
        private readonly Address address;

        public OutlineStackServerLayout(T owner, Address address)
        {
            this.owner = owner;
            this.address = address;
        }

        public T SearchPartition
        {
            get { return owner; }
        }

        public Address DeployIcon
        {
            get { return address; }
        }

        public bool Equals(OutlineStackServerLayout<T> other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // The static Equals is true when both owners are null and otherwise defers to the
            // owner's own Equals.
            return Equals(SearchPartition, other.SearchPartition) && DeployIcon.Equals(other.DeployIcon);
        }

        public override bool Equals(object obj)
        {
            // The as cast gives null for any other type, so such objects fall into the null check
            // and compare unequal.
            return Equals(obj as OutlineStackServerLayout<T>);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                T item = SearchPartition;
                // Overflow wraps inside unchecked rather than throwing; for example, an owner hash
                // of 1 and an address hash of 2 give (1*397) ^ 2 = 399.
                return (item.GetHashCode()*397) ^ DeployIcon.GetHashCode();
            }
        }
    }

    public sealed class DialogServerLayout<T> where T : class, FormSetServerLayout
    {
        private readonly OutlineStackServerLayout<T> target;

        public DialogServerLayout(OutlineStackServerLayout<T> target)
        {
            this.target = target;
        }

        public T SearchPartition
        {
            get { return target.SearchPartition; }
        }

        public Address DeployIcon
        {
            get { return target.DeployIcon; }
        }

        /// <summary>
        /// Passes the address with IoStyle.Any to DetachSelection and raises the event
        /// synchronously with the owner and the routes found.
        /// </summary>
        public void PrintStub()
        {
            var routes = Router.CleanAddin.ExitActivator.DetachSelection(DeployIcon, IoStyle.Any);

            OnRoutesFound(new SelectionSiteServerLayout<T>(SearchPartition, routes));
        }

        public event EventHandler<SelectionSiteServerLayout<T>> syncObjectCache;

        private void OnRoutesFound(SelectionSiteServerLayout<T> args)
        {
            // The handler is copied to a local so that an unsubscribe between the null check and
            // the call cannot leave a null delegate to invoke.
            var handler = syncObjectCache;

            if (handler != null) handler(this, args);
        }
    }

    public class DockingPaneStreamServerLayout : PaneSettingsServerLayout<int>, ActionTokenServerLayout, IDisposable
    {
        private readonly int index;
        private readonly int activity;

        public DockingPaneStreamServerLayout(
            int index,
            int activity)
        {
            this.index = index;
            this.activity = activity;
        }

        public int Index
        {
            get { return index; }
        }

        int ActionTokenServerLayout.ToggleActivity()
        {
            return activity;
        }

        ILabelsFormat ActionTokenServerLayout.HidePackage
        {
            get { return null; }
        }

        /// <summary>
        /// The add and remove accessors are empty, so subscribers are never stored and the event
        /// can never fire.
        /// </summary>
        event EventHandler<ComponentDesignerServerLayout> ActionTokenServerLayout.idHandle { add { } remove { } }

        ~DockingPaneStreamServerLayout()
        {
            // The finalizer passes false so that an override does not touch other managed objects
            // during finalization.
            CopyBookmark(false);
        }

        public void Dispose()
        {
            CopyBookmark(true);
            // After an explicit Dispose, the finalizer is suppressed so CopyBookmark does not run
            // a second time.
            GC.SuppressFinalize(this);
        }

        protected virtual void CopyBookmark(bool disposing)
        {
        }
    }
}
