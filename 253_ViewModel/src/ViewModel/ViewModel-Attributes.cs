/*
 * Defines four sealed, generic two-value holders that each store a pair of values once at
 * construction and never change them. They have value-based equality, hash codes and readable text
 * output. Each class gives back its first value through one property and its second through
 * another. ToString, Equals and GetHashCode all read the same two readonly fields, so objects
 * built from equal values compare equal and hash alike. The file also declares a delegate that
 * maps a short port number to a DeviceBulkIOPortViewModel, and an interface with three cue
 * operations that each take a list of ints.
 */
namespace ViewModel
{
    /// <summary>
    /// Immutable pair whose Equals, GetHashCode and ToString depend only on the two values passed
    /// to the constructor, so it can serve as a composite dictionary key or grouping key.
    /// </summary>
    internal sealed class ProcessAttributeServerLayout<RouterLevelServerLayout, AttributeValuesServerLayout>
    {
        /// <summary>
        /// Hidden from the debugger's variable view so that only the control and number properties
        /// show, not the same values twice.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly RouterLevelServerLayout nextPropStore;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly AttributeValuesServerLayout syncObjectCache;
        /// <summary>
        /// DebuggerHidden makes the debugger step over this code. Neither argument is checked, so
        /// null is stored as given wherever the type argument allows it.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public ProcessAttributeServerLayout(RouterLevelServerLayout nextPropStore, AttributeValuesServerLayout syncObjectCache)
        {
            this.nextPropStore = nextPropStore;
            this.syncObjectCache = syncObjectCache;
        }

        /// <summary>
        /// Returns the first constructor argument; the second is exposed through number.
        /// </summary>
        public RouterLevelServerLayout control
        {
            get
            {
                return this.nextPropStore;
            }
        }

        public AttributeValuesServerLayout number
        {
            get
            {
                return this.syncObjectCache;
            }
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            builder.Append("{ control = ");
            builder.Append((object)this.nextPropStore);
            builder.Append(", number = ");
            builder.Append((object)this.syncObjectCache);
            builder.Append(" }");
            return builder.ToString();
        }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            // The as-cast yields null for any other type, including this class with different type
            // arguments, so such objects are never equal to this one.
            ViewModel.ProcessAttributeServerLayout<RouterLevelServerLayout, AttributeValuesServerLayout> other = value as ViewModel.ProcessAttributeServerLayout<RouterLevelServerLayout, AttributeValuesServerLayout>;
            // EqualityComparer.Default uses IEquatable when the type provides it and treats two
            // nulls as equal, so a pair holding null values still compares without throwing.
            return other != null && System.Collections.Generic.EqualityComparer<RouterLevelServerLayout>.Default.Equals(this.nextPropStore, other.nextPropStore) && System.Collections.Generic.EqualityComparer<AttributeValuesServerLayout>.Default.Equals(this.syncObjectCache, other.syncObjectCache);
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // The hash starts from a fixed seed. It is multiplied and added once per value, so
            // swapping the two values usually changes the hash.
            int num = 755166807;
            // The multiply can overflow; in the default unchecked context it wraps around instead
            // of throwing. A null value contributes 0 through the default comparer.
            num = -1521134295 * num + System.Collections.Generic.EqualityComparer<RouterLevelServerLayout>.Default.GetHashCode(this.nextPropStore);
            // The result stays stable only while each stored value's own hash code stays the same,
            // so mutable values held here can break lookups in hash-based collections.
            return -1521134295 * num + System.Collections.Generic.EqualityComparer<AttributeValuesServerLayout>.Default.GetHashCode(this.syncObjectCache);
        }
    }

    /// <summary>
    /// Same immutable value-equality pair, exposing its values as redunancyRank and cardNumber.
    /// </summary>
    internal sealed class ViewLayoutServerLayout<RedundancyValueServerLayout, NumericValueServerLayout>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly RedundancyValueServerLayout nextPropStore;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly NumericValueServerLayout syncObjectCache;
        [System.Diagnostics.DebuggerHidden]
        public ViewLayoutServerLayout(RedundancyValueServerLayout nextPropStore, NumericValueServerLayout syncObjectCache)
        {
            this.nextPropStore = nextPropStore;
            this.syncObjectCache = syncObjectCache;
        }

        public RedundancyValueServerLayout redunancyRank
        {
            get
            {
                return this.nextPropStore;
            }
        }

        public NumericValueServerLayout cardNumber
        {
            get
            {
                return this.syncObjectCache;
            }
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            // The labels written here must match the property names by hand, so renaming a
            // property means editing this text too.
            builder.Append("{ redunancyRank = ");
            builder.Append((object)this.nextPropStore);
            builder.Append(", cardNumber = ");
            builder.Append((object)this.syncObjectCache);
            builder.Append(" }");
            return builder.ToString();
        }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            ViewModel.ViewLayoutServerLayout<RedundancyValueServerLayout, NumericValueServerLayout> other = value as ViewModel.ViewLayoutServerLayout<RedundancyValueServerLayout, NumericValueServerLayout>;
            return other != null && System.Collections.Generic.EqualityComparer<RedundancyValueServerLayout>.Default.Equals(this.nextPropStore, other.nextPropStore) && System.Collections.Generic.EqualityComparer<NumericValueServerLayout>.Default.Equals(this.syncObjectCache, other.syncObjectCache);
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // The seed differs from the other classes in this file, but equality never crosses
            // classes anyway, because the as-cast rejects them.
            int num = -1692612188;
            num = -1521134295 * num + System.Collections.Generic.EqualityComparer<RedundancyValueServerLayout>.Default.GetHashCode(this.nextPropStore);
            return -1521134295 * num + System.Collections.Generic.EqualityComparer<NumericValueServerLayout>.Default.GetHashCode(this.syncObjectCache);
        }
    }

    /// <summary>
    /// Same immutable pair pattern; the first value is returned by s and the second by io.
    /// </summary>
    internal sealed class DirectorySetServerLayout<SlotBitmapServerLayout, IOLiveDataServerLayout>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly SlotBitmapServerLayout nextPropStore;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly IOLiveDataServerLayout syncObjectCache;
        [System.Diagnostics.DebuggerHidden]
        public DirectorySetServerLayout(SlotBitmapServerLayout nextPropStore, IOLiveDataServerLayout syncObjectCache)
        {
            this.nextPropStore = nextPropStore;
            this.syncObjectCache = syncObjectCache;
        }

        public SlotBitmapServerLayout s
        {
            get
            {
                return this.nextPropStore;
            }
        }

        public IOLiveDataServerLayout io
        {
            get
            {
                return this.syncObjectCache;
            }
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            // For values A and B the output is "{ s = A, io = B }".
            builder.Append("{ s = ");
            builder.Append((object)this.nextPropStore);
            builder.Append(", io = ");
            builder.Append((object)this.syncObjectCache);
            builder.Append(" }");
            return builder.ToString();
        }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            ViewModel.DirectorySetServerLayout<SlotBitmapServerLayout, IOLiveDataServerLayout> other = value as ViewModel.DirectorySetServerLayout<SlotBitmapServerLayout, IOLiveDataServerLayout>;
            // Evaluation short-circuits: the second value is compared only when the first values
            // are equal.
            return other != null && System.Collections.Generic.EqualityComparer<SlotBitmapServerLayout>.Default.Equals(this.nextPropStore, other.nextPropStore) && System.Collections.Generic.EqualityComparer<IOLiveDataServerLayout>.Default.Equals(this.syncObjectCache, other.syncObjectCache);
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            int num = 1481231096;
            num = -1521134295 * num + System.Collections.Generic.EqualityComparer<SlotBitmapServerLayout>.Default.GetHashCode(this.nextPropStore);
            return -1521134295 * num + System.Collections.Generic.EqualityComparer<IOLiveDataServerLayout>.Default.GetHashCode(this.syncObjectCache);
        }
    }

    /// <summary>
    /// Same immutable pair pattern; the first value is returned by vm and the second by n.
    /// </summary>
    internal sealed class StubTokenServerLayout<IOConfigurePortPackageServerLayout, ServerConfigurationViewModelServerLayout>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly IOConfigurePortPackageServerLayout nextPropStore;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly ServerConfigurationViewModelServerLayout syncObjectCache;
        [System.Diagnostics.DebuggerHidden]
        public StubTokenServerLayout(IOConfigurePortPackageServerLayout nextPropStore, ServerConfigurationViewModelServerLayout syncObjectCache)
        {
            this.nextPropStore = nextPropStore;
            this.syncObjectCache = syncObjectCache;
        }

        public IOConfigurePortPackageServerLayout vm
        {
            get
            {
                return this.nextPropStore;
            }
        }

        public ServerConfigurationViewModelServerLayout n
        {
            get
            {
                return this.syncObjectCache;
            }
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            builder.Append("{ vm = ");
            builder.Append((object)this.nextPropStore);
            builder.Append(", n = ");
            builder.Append((object)this.syncObjectCache);
            builder.Append(" }");
            return builder.ToString();
        }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            // Passing null gives a null other, so Equals(null) returns false.
            ViewModel.StubTokenServerLayout<IOConfigurePortPackageServerLayout, ServerConfigurationViewModelServerLayout> other = value as ViewModel.StubTokenServerLayout<IOConfigurePortPackageServerLayout, ServerConfigurationViewModelServerLayout>;
            return other != null && System.Collections.Generic.EqualityComparer<IOConfigurePortPackageServerLayout>.Default.Equals(this.nextPropStore, other.nextPropStore) && System.Collections.Generic.EqualityComparer<ServerConfigurationViewModelServerLayout>.Default.Equals(this.syncObjectCache, other.syncObjectCache);
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // Both Equals and this hash use the same two fields, which keeps the rule that equal
            // objects have equal hash codes.
            int num = 417627815;
            num = -1521134295 * num + System.Collections.Generic.EqualityComparer<IOConfigurePortPackageServerLayout>.Default.GetHashCode(this.nextPropStore);
            return -1521134295 * num + System.Collections.Generic.EqualityComparer<ServerConfigurationViewModelServerLayout>.Default.GetHashCode(this.syncObjectCache);
        }
    }

    /// <summary>
    /// Any method bound to this delegate receives only a short port number and must return the port
    /// view model itself; the delegate fixes no rule for unknown numbers.
    /// </summary>
    internal delegate PRIRORA.ViewModel.IO.DeviceBulkIOPortViewModel ActivityInfoServerLayout(short portNumber);

    /// <summary>
    /// Each operation receives the caller's List&lt;int&gt; itself, not a copy, so any change an
    /// implementation makes to the list is seen by the caller.
    /// </summary>
    internal interface DirectoryEventArgsServerLayout
    {
        /// <summary>
        /// Copy, move and delete share one parameter shape, so callers can route the same list to
        /// whichever operation applies.
        /// </summary>
        void CopyCue(System.Collections.Generic.List<int> editList);
        void MoveCue(System.Collections.Generic.List<int> editList);
        void DeleteCue(System.Collections.Generic.List<int> editList);
    }
}
