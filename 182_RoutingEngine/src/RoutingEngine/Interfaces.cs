/*
 * Declares shared contracts and small value holders for the routing engine. The enums give fixed
 * integer codes; SymbolFactoryPaneSite is what the BuilderSettingsPaneSite methods return for a
 * Route. The interfaces are built mostly from read-only properties and events, and several of them
 * stack on ActionPaneSite<int>. The six sealed generic classes each hold two or three values. They
 * are set once in the constructor and compared by value in Equals, GetHashCode and ToString. No
 * type here keeps shared state or needs calls in a set order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;

namespace PRIRORA.RoutingEngine{
    /// <summary>
    /// Codes run 0 through 24 with no gaps, 25 members in all; an integer cast outside that range
    /// still compiles but matches no named member.
    /// </summary>
    public enum SymbolFactoryPaneSite{
        childHandler = 0,
        sessionPosition = 1,
        idInstance = 2,
        userDataAvailable = 3,
        containerInstance = 4,
        nameHandle = 5,
        firstVersion = 6,
        nameLength = 7,
        namesList = 8,
        firstOptions = 9,
        activeCancel = 10,
        idMap = 11,
        dataMap = 12,
        lastCategory = 13,
        previousUserData = 14,
        syncObjectCount = 15,
        parentWindow = 16,
        activeOptions = 17,
        handlerSet = 18,
        reasonPosition = 19,
        idInitialized = 20,
        addressAvailable = 21,
        urlList = 22,
        colorInstance = 23,
        currentOptions = 24,
    }
    /// <summary>
    /// Reuses the first two member names and values of SymbolFactoryPaneSite, but the two enums are
    /// separate types and need an explicit cast between them.
    /// </summary>
    public enum ProcessContextPaneSite{
        childHandler = 0,
        sessionPosition = 1,
    }
    /// <summary>
    /// Constrains pinInstance to a ClientProviderPaneSite whose event argument is symbolDraws, and
    /// symbolDraws to an EventArgs that also implements ISpecifiesInputActionData.
    /// ActionPaneSite&lt;int&gt; is reached both directly and through MemoryPaneSite, so
    /// AttachPackage resolves to one int property.
    /// </summary>
    public interface BitmapTokenPaneSite<pinInstance, symbolDraws>:PathFactoryPaneSite, MemoryPaneSite, ActionPaneSite<int>
        where pinInstance:ClientProviderPaneSite<symbolDraws>
        where symbolDraws:EventArgs, PRIRORA.NetworkTypes.InputActionLib.ISpecifiesInputActionData{
        /// <summary>
        /// Carries the same two type arguments through, so an implementer is bound to the pair it
        /// was declared with.
        /// </summary>
        MenuStreamPaneSite<pinInstance, symbolDraws> SourceSummer{get;}
    }
    /// <summary>
    /// Bit flags meant to be combined with |, for example sessionPosition | idInstance gives 3 and
    /// sessionPosition | nameHandle gives 17.
    /// </summary>
    [Flags]
    public enum MenuItemTreePaneSite{
        /// <summary>
        /// Zero sets no bit, so it means no flags, and HasFlag(childHandler) returns true for any
        /// value.
        /// </summary>
        childHandler = 0 << 0,
        sessionPosition = 1 << 0,
        idInstance = 1 << 1,
        userDataAvailable = 1 << 2,
        containerInstance = 1 << 3,
        nameHandle = 1 << 4,
    }
    /// <summary>
    /// Subscribers to idMap get a ConditionManagerPaneSite as the event argument; JoinActivator
    /// returns a plain int whose meaning is set by the implementer.
    /// </summary>
    public interface ResourceAttributePaneSite{
        ILabelsFormat AllocateFunction{get;}
        int JoinActivator();
        event EventHandler<ConditionManagerPaneSite> idMap;
    }

    /// <summary>
    /// Each of the three methods maps one Route to a SymbolFactoryPaneSite code, so callers can
    /// switch on the result directly.
    /// </summary>
    public interface BuilderSettingsPaneSite{
        HostID RebuildNode{get;}
        SymbolFactoryPaneSite SearchServer(Route pinInstance);
        SymbolFactoryPaneSite DetachMenu(Route pinInstance);
        SymbolFactoryPaneSite OrderDisk(Route pinInstance);
    }
    /// <summary>
    /// Sending-side endpoint, with port and slot held as 16-bit signed values (-32768 to 32767).
    /// </summary>
    public interface StoreAttributePaneSite{
        Address Source{get;}
        short TxPort{get;}
        short TxSlot{get;}
    }
    /// <summary>
    /// Mirror of StoreAttributePaneSite for the receiving side.
    /// </summary>
    public interface PluginTablePaneSite{
        Address Destination{get;}
        short RxPort{get;}
        short RxSlot{get;}
    }
    /// <summary>
    /// Exposes only getters, so a consumer can read the seven services but never replace them
    /// through this contract.
    /// </summary>
    public interface TeltanexAttributePaneSite{
        PRIRORA.CmdInterp.AddinType EnableAction{get;}
        ProcessScopePaneSite SortDockingPane{get;}
        DiskSettingsPaneSite NavigateNode{get;}
        PRIRORA.Severity.SeverityTraceSource dataMap{get;}
        HostID ChangeProject{get;}
        SelectionCollectionPaneSite EditPane{get;}
        NetManager SelectAction{get;}
    }

    /// <summary>
    /// A class that also implements PluginTablePaneSite can satisfy both Destination members with a
    /// single public property, since the signatures match.
    /// </summary>
    public interface DomainEventArgsPaneSite{
        Address Destination { get; }
    }
    /// <summary>
    /// Adds a string and a routing point to the int AttachPackage inherited from
    /// ActionPaneSite&lt;int&gt;.
    /// </summary>
    public interface MemoryPaneSite:ActionPaneSite<int> {
        string PublishServer{get;}
        PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingPoint NavigateProcess{get;}
    }
    /// <summary>
    /// The out marker makes this covariant: an ActionPaneSite&lt;string&gt; can be used as an
    /// ActionPaneSite&lt;object&gt;. This works only for reference type arguments, so
    /// ActionPaneSite&lt;int&gt; does not convert to ActionPaneSite&lt;object&gt;.
    /// </summary>
    public interface ActionPaneSite<out pinInstance>{
        pinInstance AttachPackage{get;}
    }
    /// <summary>
    /// The where clause limits the event argument type to EventArgs subclasses, so activeLine
    /// handlers always get an EventArgs-derived value.
    /// </summary>
    public interface ClientProviderPaneSite<pinInstance>:ProcessDesignerPaneSite, MemoryPaneSite, ActionPaneSite<int> where pinInstance:EventArgs{
        event EventHandler<pinInstance> activeLine;
    }
    /// <summary>
    /// Gives read-only access to the local host and to a layout object from Utils.
    /// </summary>
    public interface TemplateHelperPaneSite{
        PRIRORA.SolraLor.Domains.Host LocalHost {get;}
        Utils.ResourceLayoutPaneSite AttachAssistant{get;}
    }
    /// <summary>
    /// Immutable pair: both values are fixed in readonly fields at construction, and equality is by
    /// value rather than by reference.
    /// </summary>
    internal sealed class TextFileScopePaneSite<pinInstance, symbolDraws> {
        /// <summary>
        /// Hidden from debugger windows, so the pair shows only through its public properties.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly pinInstance childHandler;
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly symbolDraws sessionPosition;
        /// <summary>
        /// Stores both arguments as given, with no null checks, so a null component is kept and
        /// later compares equal only to another null.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public TextFileScopePaneSite(pinInstance childHandler, symbolDraws sessionPosition) {
            this.childHandler = childHandler;
            this.sessionPosition = sessionPosition;
        }
        
        public pinInstance subject {
            get {
                return this.childHandler;
            }
        }
        public symbolDraws domain {
            get {
                return this.sessionPosition;
            }
        }
        [System.Diagnostics.DebuggerHidden]
        public override string ToString() {
            StringBuilder builder = new StringBuilder();
            builder.Append("{ subject = ");
            builder.Append(this.childHandler);
            builder.Append(", domain = ");
            builder.Append(this.sessionPosition);
            builder.Append(" }");
            return builder.ToString();
        }
        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value) {
            TextFileScopePaneSite<pinInstance, symbolDraws> o = value as TextFileScopePaneSite<pinInstance, symbolDraws>;
            return (o != null) && ((((EqualityComparer<pinInstance>.Default.Equals(this.childHandler, o.childHandler) && EqualityComparer<symbolDraws>.Default.Equals(this.sessionPosition, o.sessionPosition)))));
        }
        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode() {
            int num = 714021191;
            num = ((-1521134295 * num) + EqualityComparer<pinInstance>.Default.GetHashCode(this.childHandler));
            num = ((-1521134295 * num) + EqualityComparer<symbolDraws>.Default.GetHashCode(this.sessionPosition));
            return num;
        }
    }
    /// <summary>
    /// Same immutable value-pair pattern as TextFileScopePaneSite, exposed as destLeg and
    /// sourceLegs with a different hash seed.
    /// </summary>
    internal sealed class ConfigLoaderPaneSite<pinInstance, symbolDraws> {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly pinInstance childHandler;
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly symbolDraws sessionPosition;
        [System.Diagnostics.DebuggerHidden]
        public ConfigLoaderPaneSite(pinInstance childHandler, symbolDraws sessionPosition) {
            this.childHandler = childHandler;
            this.sessionPosition = sessionPosition;
        }
        
        public pinInstance destLeg {
            get {
                return this.childHandler;
            }
        }
        public symbolDraws sourceLegs {
            get {
                return this.sessionPosition;
            }
        }
        [System.Diagnostics.DebuggerHidden]
        public override string ToString() {
            StringBuilder builder = new StringBuilder();
            builder.Append("{ destLeg = ");
            builder.Append(this.childHandler);
            builder.Append(", sourceLegs = ");
            builder.Append(this.sessionPosition);
            builder.Append(" }");
            return builder.ToString();
        }
        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value) {
            ConfigLoaderPaneSite<pinInstance, symbolDraws> o = value as ConfigLoaderPaneSite<pinInstance, symbolDraws>;
            return (o != null) && ((((EqualityComparer<pinInstance>.Default.Equals(this.childHandler, o.childHandler) && EqualityComparer<symbolDraws>.Default.Equals(this.sessionPosition, o.sessionPosition)))));
        }
        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode() {
            int num = 1758538730;
            num = ((-1521134295 * num) + EqualityComparer<pinInstance>.Default.GetHashCode(this.childHandler));
            num = ((-1521134295 * num) + EqualityComparer<symbolDraws>.Default.GetHashCode(this.sessionPosition));
            return num;
        }
    }
    /// <summary>
    /// Immutable pair of a route value and a source address, compared and hashed by value like the
    /// other holders here.
    /// </summary>
    internal sealed class StreamStackPaneSite<pinInstance, symbolDraws> {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly pinInstance childHandler;
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly symbolDraws sessionPosition;
        [System.Diagnostics.DebuggerHidden]
        public StreamStackPaneSite(pinInstance childHandler, symbolDraws sessionPosition) {
            this.childHandler = childHandler;
            this.sessionPosition = sessionPosition;
        }
        
        public pinInstance route {
            get {
                return this.childHandler;
            }
        }
        public symbolDraws sourceAddress {
            get {
                return this.sessionPosition;
            }
        }
        [System.Diagnostics.DebuggerHidden]
        public override string ToString() {
            StringBuilder builder = new StringBuilder();
            builder.Append("{ route = ");
            builder.Append(this.childHandler);
            builder.Append(", sourceAddress = ");
            builder.Append(this.sessionPosition);
            builder.Append(" }");
            return builder.ToString();
        }
        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value) {
            StreamStackPaneSite<pinInstance, symbolDraws> o = value as StreamStackPaneSite<pinInstance, symbolDraws>;
            return (o != null) && ((((EqualityComparer<pinInstance>.Default.Equals(this.childHandler, o.childHandler) && EqualityComparer<symbolDraws>.Default.Equals(this.sessionPosition, o.sessionPosition)))));
        }
        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode() {
            int num = -2090354983;
            num = ((-1521134295 * num) + EqualityComparer<pinInstance>.Default.GetHashCode(this.childHandler));
            num = ((-1521134295 * num) + EqualityComparer<symbolDraws>.Default.GetHashCode(this.sessionPosition));
            return num;
        }
    }
    /// <summary>
    /// Immutable pair whose first value is exposed through the method k rather than a property,
    /// while the second is a normal property.
    /// </summary>
    internal sealed class ToolbarScopePaneSite<pinInstance, symbolDraws> {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly pinInstance childHandler;
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly symbolDraws sessionPosition;
        [System.Diagnostics.DebuggerHidden]
        public ToolbarScopePaneSite(pinInstance childHandler, symbolDraws sessionPosition) {
            this.childHandler = childHandler;
            this.sessionPosition = sessionPosition;
        }
        
        /// <summary>
        /// Returns the stored first value directly; repeated calls return the same stored value.
        /// </summary>
        public pinInstance k() {
            return this.childHandler;
        }
        public symbolDraws destAddress {
            get {
                return this.sessionPosition;
            }
        }
        [System.Diagnostics.DebuggerHidden]
        public override string ToString() {
            StringBuilder builder = new StringBuilder();
            builder.Append("{ <>h__TransparentIdentifier0 = ");
            builder.Append(this.childHandler);
            builder.Append(", destAddress = ");
            builder.Append(this.sessionPosition);
            builder.Append(" }");
            return builder.ToString();
        }
        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value) {
            ToolbarScopePaneSite<pinInstance, symbolDraws> o = value as ToolbarScopePaneSite<pinInstance, symbolDraws>;
            return (o != null) && ((((EqualityComparer<pinInstance>.Default.Equals(this.childHandler, o.childHandler) && EqualityComparer<symbolDraws>.Default.Equals(this.sessionPosition, o.sessionPosition)))));
        }
        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode() {
            int num = 1493816972;
            num = ((-1521134295 * num) + EqualityComparer<pinInstance>.Default.GetHashCode(this.childHandler));
            num = ((-1521134295 * num) + EqualityComparer<symbolDraws>.Default.GetHashCode(this.sessionPosition));
            return num;
        }
    }
    /// <summary>
    /// Immutable triple holding a result, a stream and a node, built on the same value-equality
    /// pattern as the two-value holders.
    /// </summary>
    internal sealed class SymbolContextPaneSite<TResult, TStream, TNode> {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly TResult childHandler;
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly TStream sessionPosition;
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly TNode idInstance;
        [System.Diagnostics.DebuggerHidden]
        public SymbolContextPaneSite(TResult childHandler, TStream sessionPosition, TNode idInstance) {
            this.childHandler = childHandler;
            this.sessionPosition = sessionPosition;
            this.idInstance = idInstance;
        }
        
        public TResult result {
            get {
                return this.childHandler;
            }
        }
        public TStream stream {
            get {
                return this.sessionPosition;
            }
        }
        public TNode node {
            get {
                return this.idInstance;
            }
        }
        [System.Diagnostics.DebuggerHidden]
        public override string ToString() {
            StringBuilder builder = new StringBuilder();
            builder.Append("{ result = ");
            builder.Append(this.childHandler);
            builder.Append(", stream = ");
            builder.Append(this.sessionPosition);
            builder.Append(", node = ");
            builder.Append(this.idInstance);
            builder.Append(" }");
            return builder.ToString();
        }
        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value) {
            SymbolContextPaneSite<TResult, TStream, TNode> o = value as SymbolContextPaneSite<TResult, TStream, TNode>;
            return (o != null) && ((((EqualityComparer<TResult>.Default.Equals(this.childHandler, o.childHandler) && EqualityComparer<TStream>.Default.Equals(this.sessionPosition, o.sessionPosition)) && EqualityComparer<TNode>.Default.Equals(this.idInstance, o.idInstance))));
        }
        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode() {
            int num = 909526772;
            num = ((-1521134295 * num) + EqualityComparer<TResult>.Default.GetHashCode(this.childHandler));
            num = ((-1521134295 * num) + EqualityComparer<TStream>.Default.GetHashCode(this.sessionPosition));
            num = ((-1521134295 * num) + EqualityComparer<TNode>.Default.GetHashCode(this.idInstance));
            return num;
        }
    }
    /// <summary>
    /// Immutable pair of a route and its result, with public properties named Route and Result and
    /// value-based Equals and GetHashCode.
    /// </summary>
    internal sealed class EditorLayoutPaneSite<pinInstance, symbolDraws> {
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly pinInstance childHandler;
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly symbolDraws sessionPosition;
        [System.Diagnostics.DebuggerHidden]
        public EditorLayoutPaneSite(pinInstance childHandler, symbolDraws sessionPosition) {
            this.childHandler = childHandler;
            this.sessionPosition = sessionPosition;
        }
        
        public pinInstance Route {
            get {
                return this.childHandler;
            }
        }
        public symbolDraws Result {
            get {
                return this.sessionPosition;
            }
        }
        [System.Diagnostics.DebuggerHidden]
        public override string ToString() {
            StringBuilder builder = new StringBuilder();
            builder.Append("{ Route = ");
            builder.Append(this.childHandler);
            builder.Append(", Result = ");
            builder.Append(this.sessionPosition);
            builder.Append(" }");
            return builder.ToString();
        }
        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value) {
            EditorLayoutPaneSite<pinInstance, symbolDraws> o = value as EditorLayoutPaneSite<pinInstance, symbolDraws>;
            return (o != null) && ((((EqualityComparer<pinInstance>.Default.Equals(this.childHandler, o.childHandler) && EqualityComparer<symbolDraws>.Default.Equals(this.sessionPosition, o.sessionPosition)))));
        }
        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode() {
            int num = -2066682315;
            num = ((-1521134295 * num) + EqualityComparer<pinInstance>.Default.GetHashCode(this.childHandler));
            num = ((-1521134295 * num) + EqualityComparer<symbolDraws>.Default.GetHashCode(this.sessionPosition));
            return num;
        }
    }
}
