/*
 * Declares the routing engine's contract interfaces, three enums, and a set of small immutable
 * holders of two or three values. Each holder class stores its values in readonly fields set once
 * by the constructor and exposes them through read-only accessors. Each holder also defines value
 * equality: Equals compares components with EqualityComparer<T>.Default, and GetHashCode folds the
 * component hashes together from a seed that differs per class. The interfaces build on each
 * other: MenuContextAspectToken<int> supplies an integer AllocateTreeNode,
 * StreamSerializerAspectToken adds a string and a RoutingPoint, and DriveListAspectToken and
 * DeviceResolverAspectToken add an event and a source accessor. No shown type holds static state,
 * and no call order is required.
 */
namespace PRIRORA.RoutingEngine
{
    using PRIRORA.CmdInterp;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes.RoutingAssignerArgs;
    using PRIRORA.Severity;
    using Utils;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    /// <summary>
    /// Ties a resolver to its event source type. queryID must be a DriveListAspectToken that raises
    /// events of type activeFont, and activeFont must derive from EventArgs and implement
    /// ISpecifiesInputActionData. This keeps SourceSummer's MemoryConverterAspectToken
    /// parameterised with a matching source and argument pair. For example,
    /// DeviceResolverAspectToken&lt;X, Y&gt; compiles only if X implements
    /// DriveListAspectToken&lt;Y&gt;.
    /// </summary>
    public interface DeviceResolverAspectToken<queryID, activeFont> : ActionContextAspectToken,
                                                                      StreamSerializerAspectToken,
                                                                      MenuContextAspectToken<int>
        where queryID : DriveListAspectToken<activeFont>
        where activeFont : EventArgs, PRIRORA.NetworkTypes.InputActionLib.ISpecifiesInputActionData     
    {
        /// <summary>Gets the source summer.</summary>
        /// <value>The source summer.</value>
        MemoryConverterAspectToken<queryID, activeFont> SourceSummer
        {
            get;
        }
    }

    /// <summary>
    /// Event source contract whose implementers raise generatorID with arguments of type queryID,
    /// which must derive from EventArgs. MenuContextAspectToken&lt;int&gt; is listed both directly
    /// and through StreamSerializerAspectToken, but an interface member is implemented once, so
    /// AllocateTreeNode still has a single implementation.
    /// </summary>
    public interface DriveListAspectToken<queryID> : NetworkFactoryAspectToken,
                                                     StreamSerializerAspectToken,
                                                     MenuContextAspectToken<int>
        where queryID : EventArgs
    {
        /// <summary>
        /// When this interface is reached through DeviceResolverAspectToken, the argument type is
        /// that resolver's activeFont, so handlers receive arguments that implement
        /// ISpecifiesInputActionData.
        /// </summary>
        event EventHandler<queryID> generatorID;
    }

    /// <summary>
    /// Adds a string and a RoutingPoint to the integer AllocateTreeNode inherited from
    /// MenuContextAspectToken&lt;int&gt;. Every member is get-only, so this contract offers no way
    /// to change them.
    /// </summary>
    public interface StreamSerializerAspectToken : MenuContextAspectToken<int>
    {
        string CleanRegistry { get; }

        RoutingPoint LoadPartition { get; }
    }

    /// <summary>
    /// The out modifier makes this interface covariant: a MenuContextAspectToken&lt;string&gt; can
    /// be used where a MenuContextAspectToken&lt;object&gt; is expected. Variance applies only to
    /// reference type arguments, so the MenuContextAspectToken&lt;int&gt; used above converts to no
    /// other instantiation.
    /// </summary>
    public interface MenuContextAspectToken<out queryID>
    {
        queryID AllocateTreeNode { get; }
    }

    /// <summary>
    /// Pairs a ClientTypeAspectToken with a Host, both get-only, so consumers can read them but not
    /// replace them through this interface.
    /// </summary>
    public interface QueueQueueAspectToken
    {
        ClientTypeAspectToken UncheckAction
        {
            get;
        }     

        Host LocalHost
        {
            get;
        }
    }

    /// <summary>
    /// Groups seven get-only dependencies, among them a SeverityTraceSource, a DatabaseSite, a
    /// HostID and a NetManager, so a consumer can hold one reference instead of seven.
    /// </summary>
    public interface OutlineContextAspectToken
    {
        SeverityTraceSource cancelCount
        {
            get;
        }

        DatabaseSite LoadPlugin
        {
            get;
        }

        HostID ProcessXmlFile
        {
            get;
        }

        NetManager SortTemplate
        {
            get;
        }

        DeviceInfoAspectToken CleanOutline
        {
            get;
        }

        ControlContextAspectToken BatchBuildMethod
        {
            get;
        }

        TreeNodeSiteAspectToken DisableBookmark
        {
            get;
        }
    }

    /// <summary>
    /// Sending end of a link. TreeNodeTableAspectToken below has the matching receiving fields
    /// Destination, RxPort and RxSlot. Ports and slots are short, so each ranges from -32768 to
    /// 32767.
    /// </summary>
    public interface GroupAspectToken
    {
        /// <summary>
        /// Gets the source address.
        /// </summary>
        Address Source
        {
            get;
        }

        /// <summary>
        /// Gets the source port.
        /// </summary>
        short TxPort
        {
            get;
        }

        /// <summary>
        /// Gets the source slot.
        /// </summary>
        short TxSlot
        {
            get;
        }
    }

    /// <summary>
    /// Immutable pair of a subject and a domain. Because both fields are readonly and set only
    /// here, Equals and GetHashCode stay fixed while the components themselves don't change, which
    /// keeps an instance usable as a dictionary key or set member. The debugger attributes hide the
    /// raw fields and skip stepping into these members.
    /// </summary>
    internal sealed class ControlEditorAspectToken<T0, T1>
    {
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        private readonly T0 queryID;
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        private readonly T1 activeFont;

        [DebuggerHidden]
        public ControlEditorAspectToken(T0 queryID, T1 activeFont)
        {
            this.queryID = queryID;
            this.activeFont = activeFont;
        }

        public T0 subject { get { return this.queryID; } }
        public T1 domain { get { return this.activeFont; } }

        [DebuggerHidden]
        public override string ToString()
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();

            // For subject 3 and domain "x" this builds "{ subject = 3, domain = x }".
            // StringBuilder.Append appends nothing for null, so a null domain gives "{ subject =
            // 3, domain =  }".
            builder.Append("{ subject = ");
            builder.Append(this.queryID);
            builder.Append(", domain = ");
            builder.Append(this.activeFont);
            builder.Append(" }");
            return builder.ToString();
        }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // The as cast yields null for null, for any other class, and for this class with
            // different type arguments, so all of those compare unequal. Because the class is
            // sealed, no subclass can pass the cast.
            var casted = value as ControlEditorAspectToken<T0, T1>;

            // EqualityComparer<T>.Default uses IEquatable<T> when the type implements it and
            // object.Equals otherwise, and it treats two nulls as equal, so null components
            // compare without throwing.
            return casted != null &&
                   EqualityComparer<T0>.Default.Equals(this.queryID, casted.queryID) &&
                   EqualityComparer<T1>.Default.Equals(this.activeFont, casted.activeFont);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Each step multiplies the running hash by -1521134295 and adds the next component's
            // hash. In the default unchecked context the product wraps instead of throwing, and a
            // null component contributes 0. Because the multiply falls between components,
            // swapping subject and domain generally changes the hash.
            int hash = 714021191;

            hash = (-1521134295 * hash) + EqualityComparer<T0>.Default.GetHashCode(this.queryID);
            hash = (-1521134295 * hash) + EqualityComparer<T1>.Default.GetHashCode(this.activeFont);
            return hash;
        }
    }

    /// <summary>
    /// Same immutable pair shape, holding destLeg and sourceLegs, with its own hash seed. If T1 is
    /// a List&lt;T&gt; or an array, Equals on sourceLegs compares references, not contents, so two
    /// holders with equal but separate lists are unequal.
    /// </summary>
    internal sealed class TextFileSettingsAspectToken<T0, T1>
    {
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        private readonly T0 queryID;
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        private readonly T1 activeFont;

        [DebuggerHidden]
        public TextFileSettingsAspectToken(T0 queryID, T1 activeFont)
        {
            this.queryID = queryID;
            this.activeFont = activeFont;
        }

        public T0 destLeg { get { return this.queryID; } }
        public T1 sourceLegs { get { return this.activeFont; } }      

        [DebuggerHidden]
        public override string ToString()
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();

            builder.Append("{ destLeg = ");
            builder.Append(this.queryID);
            builder.Append(", sourceLegs = ");
            builder.Append(this.activeFont);
            builder.Append(" }");
            return builder.ToString();
        }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            var casted = value as TextFileSettingsAspectToken<T0, T1>;

            return casted != null &&
                   EqualityComparer<T0>.Default.Equals(this.queryID, casted.queryID) &&
                   EqualityComparer<T1>.Default.Equals(this.activeFont, casted.activeFont);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            int hash = 1758538730;

            hash = (-1521134295 * hash) + EqualityComparer<T0>.Default.GetHashCode(this.queryID);
            hash = (-1521134295 * hash) + EqualityComparer<T1>.Default.GetHashCode(this.activeFont);
            return hash;
        }
    }

    /// <summary>
    /// Pair of route and sourceAddress that follows the same equality, hashing and text rules as
    /// the pairs above.
    /// </summary>
    internal sealed class IconSiteAspectToken<T0, T1>
    {
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        private readonly T0 queryID;
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        private readonly T1 activeFont;

        [DebuggerHidden]
        public IconSiteAspectToken(T0 queryID, T1 activeFont)
        {
            this.queryID = queryID;
            this.activeFont = activeFont;
        }

        public T0 route { get { return this.queryID; } }
        public T1 sourceAddress { get { return this.activeFont; } }

        [DebuggerHidden]
        public override string ToString()
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();

            builder.Append("{ route = ");
            builder.Append(this.queryID);
            builder.Append(", sourceAddress = ");
            builder.Append(this.activeFont);
            builder.Append(" }");
            return builder.ToString();
        }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            var casted = value as IconSiteAspectToken<T0, T1>;

            return casted != null &&
                   EqualityComparer<T0>.Default.Equals(this.queryID, casted.queryID) &&
                   EqualityComparer<T1>.Default.Equals(this.activeFont, casted.activeFont);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            int hash = -2090354983;

            hash = (-1521134295 * hash) + EqualityComparer<T0>.Default.GetHashCode(this.queryID);
            hash = (-1521134295 * hash) + EqualityComparer<T1>.Default.GetHashCode(this.activeFont);
            return hash;
        }
    }

    /// <summary>
    /// Pair whose first component is read through the method k() rather than a property, and whose
    /// second is destAddress.
    /// </summary>
    internal sealed class SolutionQueueAspectToken<T0, T1>
    {
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        private readonly T0 queryID;
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        private readonly T1 activeFont;

        [DebuggerHidden]
        public SolutionQueueAspectToken(T0 queryID, T1 activeFont)
        {
            this.queryID = queryID;
            this.activeFont = activeFont;
        }

        public T0 k() { return this.queryID; }
        public T1 destAddress { get { return this.activeFont; } }

        [DebuggerHidden]
        public override string ToString()
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();

            // The text output labels the first component differently from the k() accessor, so
            // logs and code use different names for the same value.
            builder.Append("{ <>h__TransparentIdentifier0 = ");
            builder.Append(this.queryID);
            builder.Append(", destAddress = ");
            builder.Append(this.activeFont);
            builder.Append(" }");
            return builder.ToString();
        }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            var casted = value as SolutionQueueAspectToken<T0, T1>;

            return casted != null &&
                   EqualityComparer<T0>.Default.Equals(this.queryID, casted.queryID) &&
                   EqualityComparer<T1>.Default.Equals(this.activeFont, casted.activeFont);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            int hash = 1493816972;

            hash = (-1521134295 * hash) + EqualityComparer<T0>.Default.GetHashCode(this.queryID);
            hash = (-1521134295 * hash) + EqualityComparer<T1>.Default.GetHashCode(this.activeFont);
            return hash;
        }
    }

    /// <summary>
    /// The only three-component holder here, with result, stream and node. Equals requires all
    /// three components to match.
    /// </summary>
    internal sealed class PageProviderAspectToken<T0, T1, T2>
    {
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        private readonly T0 queryID;
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        private readonly T1 activeFont;
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        private readonly T2 sessionCache;

        [DebuggerHidden]
        public PageProviderAspectToken(T0 queryID, T1 activeFont, T2 sessionCache)
        {
            this.queryID = queryID;
            this.activeFont = activeFont;
            this.sessionCache = sessionCache;
        }

        public T0 result { get { return this.queryID; } }
        public T1 stream { get { return this.activeFont; } }
        public T2 node { get { return this.sessionCache; } }

        [DebuggerHidden]
        public override string ToString()
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();

            builder.Append("{ result = ");
            builder.Append(this.queryID);
            builder.Append(", stream = ");
            builder.Append(this.activeFont);
            builder.Append(", node = ");
            builder.Append(this.sessionCache);
            builder.Append(" }");
            return builder.ToString();
        }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            var casted = value as PageProviderAspectToken<T0, T1, T2>;

            return casted != null &&
                   EqualityComparer<T0>.Default.Equals(this.queryID, casted.queryID) &&
                   EqualityComparer<T1>.Default.Equals(this.activeFont, casted.activeFont) &&
                   EqualityComparer<T2>.Default.Equals(this.sessionCache, casted.sessionCache);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // With seed s, multiplier m = -1521134295 and component hashes a, b and c, the result
            // is ((s*m + a)*m + b)*m + c, wrapped to 32 bits at each step.
            int hash = 909526772;

            hash = (-1521134295 * hash) + EqualityComparer<T0>.Default.GetHashCode(this.queryID);
            hash = (-1521134295 * hash) + EqualityComparer<T1>.Default.GetHashCode(this.activeFont);
            hash = (-1521134295 * hash) + EqualityComparer<T2>.Default.GetHashCode(this.sessionCache);
            return hash;
        }
    }

    /// <summary>
    /// Pair of Route and Result. Unlike the other holders, its accessors and ToString labels are
    /// capitalised.
    /// </summary>
    internal sealed class PaneStreamAspectToken<T0, T1>
    {
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        private readonly T0 queryID;
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        private readonly T1 activeFont;

        [DebuggerHidden]
        public PaneStreamAspectToken(T0 queryID, T1 activeFont)
        {
            this.queryID = queryID;
            this.activeFont = activeFont;
        }

        public T0 Route { get { return this.queryID; } }
        public T1 Result { get { return this.activeFont; } }

        [DebuggerHidden]
        public override string ToString()
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();

            builder.Append("{ Route = ");
            builder.Append(this.queryID);
            builder.Append(", Result = ");
            builder.Append(this.activeFont);
            builder.Append(" }");
            return builder.ToString();
        }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            var casted = value as PaneStreamAspectToken<T0, T1>;

            return casted != null &&
                   EqualityComparer<T0>.Default.Equals(this.queryID, casted.queryID) &&
                   EqualityComparer<T1>.Default.Equals(this.activeFont, casted.activeFont);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            int hash = -2066682315;

            hash = (-1521134295 * hash) + EqualityComparer<T0>.Default.GetHashCode(this.queryID);
            hash = (-1521134295 * hash) + EqualityComparer<T1>.Default.GetHashCode(this.activeFont);
            return hash;
        }
    }

    /// <summary>
    /// Maps a Route to a PackageSetAspectToken value through three separate methods and exposes a
    /// HostID through AttachFile. The return type is a plain enum, so any int cast to it could be
    /// returned, including values outside 0 through 24.
    /// </summary>
    public interface ViewOptionsAspectToken
    {
        HostID AttachFile { get; }

        PackageSetAspectToken ReduceSelection(PRIRORA.RoutingEngine.Route queryID);

        PackageSetAspectToken PublishClient(PRIRORA.RoutingEngine.Route queryID);

        PackageSetAspectToken BatchBuildTemplate(PRIRORA.RoutingEngine.Route queryID);
    }
    /// <summary>
    /// Its nonzero members are distinct powers of two, so they combine by bitwise OR: activeFont |
    /// uriHandle is 1 + 4 = 5, and (value &amp; uriHandle) != 0 tests for one bit. queryID is 0,
    /// the empty combination, so HasFlag(queryID) is true for every value.
    /// </summary>
    [Flags()]
    public enum DeviceAttributeAspectToken
    {
        queryID = 0,
        activeFont = 1,
        sessionCache = 2,
        uriHandle = 4,
        pathCache = 8,
        uriCache = 16,
    }
    /// <summary>
    /// default(OutlineCollectionAspectToken) is queryID because that member is 0.
    /// </summary>
    public enum OutlineCollectionAspectToken
    {
        queryID = 0,
        activeFont = 1,
    }
    /// <summary>
    /// A sequential enum from 0 to 24 without the Flags attribute, so its members are alternatives
    /// rather than combinable bits. A default or uninitialised value is queryID.
    /// </summary>
    public enum PackageSetAspectToken
    {
        queryID = 0,
        activeFont = 1,
        sessionCache = 2,
        uriHandle = 3,
        pathCache = 4,
        uriCache = 5,
        previousHandler = 6,
        activePropStore = 7,
        session = 8,
        cancelList = 9,
        syncObjectDisposed = 10,
        queryLength = 11,
        cancelCount = 12,
        reasonEnabled = 13,
        propStoreSet = 14,
        parentFont = 15,
        namesDisposed = 16,
        nameHandle = 17,
        propStoreLength = 18,
        firstHandler = 19,
        currentCaption = 20,
        categoryLength = 21,
        dataEnabled = 22,
        childSession = 23,
        syncObjectSet = 24,
    }
    /// <summary>
    /// Receiving end of a link, matching GroupAspectToken's sending fields, with the same short
    /// range for port and slot.
    /// </summary>
    public interface TreeNodeTableAspectToken
    {
        Address Destination { get; }
        short RxPort { get; }
        short RxSlot { get; }
    }
    /// <summary>
    /// Carries only a destination address, without a port or slot.
    /// </summary>
    public interface AddinSiteAspectToken
    {
        Address Destination { get; }
    }
    /// <summary>
    /// Combines a get-only ILabelsFormat, a FindSymbol method that returns an int, and an event
    /// whose handlers receive TemplateQueueAspectToken arguments.
    /// </summary>
    public interface BitmapAttributeAspectToken
    {
        ILabelsFormat JoinBookmark { get; }
        int FindSymbol();
        event System.EventHandler<RoutingEngine.TemplateQueueAspectToken> queryLength;
    }
}
