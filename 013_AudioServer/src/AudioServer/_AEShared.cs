/*
 * Defines one internal contravariant callback interface and six small generic holder classes that
 * bundle two, three or five values fixed at construction. Each holder exposes its values only
 * through read-only properties, so an instance never changes after the constructor runs. Equals,
 * GetHashCode and ToString are overridden on each holder so that two instances of the same closed
 * generic type compare by their component values rather than by reference, which lets them serve
 * as dictionary keys, set members or grouping keys. The debugger attributes hide the raw fields
 * and make the debugger step over constructors and overrides.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;

namespace AudioServer
{
    /// <summary>
    /// put all internal declaration here
    /// </summary>
    internal interface ActivatorService<in queryID>
    {
        /// <summary>
        /// Takes an item of the contravariant type plus a flag; because the type parameter is
        /// declared in, an implementation written for a base type can be used where one for a
        /// derived type is expected.
        /// </summary>
        void CloseTeltanex(queryID item, bool activeFont);
    }  
    /// <summary>
    /// Immutable pair with value equality; both components are assigned once in the constructor and
    /// read back unchanged through curFormatter and curFormatData.
    /// </summary>
    internal sealed class ConnectionTree<T0, T1>
    {
        /// <summary>
        /// Never-browsable fields keep the debugger showing only the public properties, so each
        /// value appears once in watch windows.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 queryID;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 activeFont;
        /// <summary>
        /// DebuggerHidden makes step-into skip this constructor; it stores its arguments without
        /// validation, so null components are allowed and flow on into Equals, hashing and
        /// ToString.
        /// </summary>
        [DebuggerHidden]
        public ConnectionTree(T0 queryID, T1 activeFont)
        {
            this.queryID = queryID;
            this.activeFont = activeFont;
        }
        public T0 curFormatter
        {
            get
            {
                return this.queryID;
            }
        }
        public T1 curFormatData
        {
            get
            {
                return this.activeFont;
            }
        }
        [DebuggerHidden]
        public override string ToString()
        {
            // Builds text of the form { curFormatter = a, curFormatData = b }; a null component
            // appends nothing, giving for example { curFormatter = , curFormatData = 5 }.
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("{ curFormatter = ");
            stringBuilder.Append(this.queryID);
            stringBuilder.Append(", curFormatData = ");
            stringBuilder.Append(this.activeFont);
            stringBuilder.Append(" }");
            return stringBuilder.ToString();
        }
        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // The as cast yields null for null input, for unrelated types and for a ConnectionTree
            // with different type arguments, so all of those compare unequal; components are then
            // compared with the default comparer, which treats two nulls as equal and uses
            // IEquatable when the type provides it.
            ConnectionTree<T0, T1> connectionTree = value as ConnectionTree<T0, T1>;
            return connectionTree != null && EqualityComparer<T0>.Default.Equals(this.queryID, connectionTree.queryID) && EqualityComparer<T1>.Default.Equals(this.activeFont, connectionTree.activeFont);
        }
        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Starts from a fixed per-class seed and folds each component in as h = -1521134295 *
            // h + hash(component), wrapping on overflow in the default unchecked context. Order
            // matters: with int components, whose hash is the value itself, (1, 2) and (2, 1)
            // differ by -1521134295 * (1 - 2) + (2 - 1) = 1521134296. A null component contributes
            // 0, so equal instances always hash equally.
            int num = -1487400100;
            num = -1521134295 * num + EqualityComparer<T0>.Default.GetHashCode(this.queryID);
            return -1521134295 * num + EqualityComparer<T1>.Default.GetHashCode(this.activeFont);
        }
    }

    /// <summary>
    /// Immutable triple with the same construction, equality and hashing rules as ConnectionTree,
    /// exposing its three values as curRegular, curPath and curEnabled in constructor order.
    /// </summary>
    internal sealed class ProjectDesigner<T0, T1, T2> 
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 queryID;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 activeFont;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T2 sessionCache;
        [DebuggerHidden]
        public ProjectDesigner(T0 queryID, T1 activeFont, T2 sessionCache)
        {
            this.queryID = queryID;
            this.activeFont = activeFont;
            this.sessionCache = sessionCache;
        }
        public T0 curRegular
        {
            get
            {
                return this.queryID;
            }
        }
        public T1 curPath
        {
            get
            {
                return this.activeFont;
            }
        }
        public T2 curEnabled
        {
            get
            {
                return this.sessionCache;
            }
        }
        [DebuggerHidden]
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("{ curRegular = ");
            stringBuilder.Append(this.queryID);
            stringBuilder.Append(", curPath = ");
            stringBuilder.Append(this.activeFont);
            stringBuilder.Append(", curEnabled = ");
            stringBuilder.Append(this.sessionCache);
            stringBuilder.Append(" }");
            return stringBuilder.ToString();
        }
        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // All three components must match pairwise in order; the && chain stops at the first
            // mismatch, so later components are not compared once an earlier one differs.
            ProjectDesigner<T0, T1, T2> worldFace = value as ProjectDesigner<T0, T1, T2>;
            return worldFace != null && EqualityComparer<T0>.Default.Equals(this.queryID, worldFace.queryID) && EqualityComparer<T1>.Default.Equals(this.activeFont, worldFace.activeFont) && EqualityComparer<T2>.Default.Equals(this.sessionCache, worldFace.sessionCache);
        }
        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Same fold as the pair but over three components with its own seed; swapping the
            // curPath and curEnabled values generally changes the result because each earlier term
            // is multiplied once more.
            int num = -1942660512;
            num = -1521134295 * num + EqualityComparer<T0>.Default.GetHashCode(this.queryID);
            num = -1521134295 * num + EqualityComparer<T1>.Default.GetHashCode(this.activeFont);
            return -1521134295 * num + EqualityComparer<T2>.Default.GetHashCode(this.sessionCache);
        }
    }

    /// <summary>
    /// Immutable five-value holder; the constructor arguments map in order to
    /// ForwardingFunctionName, ForwardingFunctionRegular, ForwardingFunctionRegularity,
    /// ForwardedFunctionIDs and DisplayAs, and equality covers all five.
    /// </summary>
    internal sealed class ConnectionSite<T0, T1, T2, T3, T4>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 queryID;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 activeFont;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T2 sessionCache;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T3 uriHandle;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T4 pathCache;
        [DebuggerHidden]
        public ConnectionSite(T0 queryID, T1 activeFont, T2 sessionCache, T3 uriHandle, T4 pathCache)
        {
            this.queryID = queryID;
            this.activeFont = activeFont;
            this.sessionCache = sessionCache;
            this.uriHandle = uriHandle;
            this.pathCache = pathCache;
        }
        public T0 ForwardingFunctionName
        {
            get
            {
                return this.queryID;
            }
        }
        public T1 ForwardingFunctionRegular
        {
            get
            {
                return this.activeFont;
            }
        }
        public T2 ForwardingFunctionRegularity
        {
            get
            {
                return this.sessionCache;
            }
        }
        public T3 ForwardedFunctionIDs
        {
            get
            {
                return this.uriHandle;
            }
        }
        public T4 DisplayAs
        {
            get
            {
                return this.pathCache;
            }
        }
        [DebuggerHidden]
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("{ ForwardingFunctionName = ");
            stringBuilder.Append(this.queryID);
            stringBuilder.Append(", ForwardingFunctionRegular = ");
            stringBuilder.Append(this.activeFont);
            stringBuilder.Append(", ForwardingFunctionRegularity = ");
            stringBuilder.Append(this.sessionCache);
            stringBuilder.Append(", ForwardedFunctionIDs = ");
            stringBuilder.Append(this.uriHandle);
            stringBuilder.Append(", DisplayAs = ");
            stringBuilder.Append(this.pathCache);
            stringBuilder.Append(" }");
            return stringBuilder.ToString();
        }
        [DebuggerHidden]
        public override bool Equals(object value)
        {
            ConnectionSite<T0, T1, T2, T3, T4> connectionSite = value as ConnectionSite<T0, T1, T2, T3, T4>;
            // If a component type is an array or a List, the default comparer compares references,
            // so two holders whose collections have equal contents but are distinct objects are
            // unequal.
            return connectionSite != null && EqualityComparer<T0>.Default.Equals(this.queryID, connectionSite.queryID) && EqualityComparer<T1>.Default.Equals(this.activeFont, connectionSite.activeFont) && EqualityComparer<T2>.Default.Equals(this.sessionCache, connectionSite.sessionCache) && EqualityComparer<T3>.Default.Equals(this.uriHandle, connectionSite.uriHandle) && EqualityComparer<T4>.Default.Equals(this.pathCache, connectionSite.pathCache);
        }
        [DebuggerHidden]
        public override int GetHashCode()
        {
            // The five-step fold scales each component's hash by a different power of -1521134295,
            // so the same values placed in different slots rarely collide.
            int num = -1413108738;
            num = -1521134295 * num + EqualityComparer<T0>.Default.GetHashCode(this.queryID);
            num = -1521134295 * num + EqualityComparer<T1>.Default.GetHashCode(this.activeFont);
            num = -1521134295 * num + EqualityComparer<T2>.Default.GetHashCode(this.sessionCache);
            num = -1521134295 * num + EqualityComparer<T3>.Default.GetHashCode(this.uriHandle);
            return -1521134295 * num + EqualityComparer<T4>.Default.GetHashCode(this.pathCache);
        }
    }
    /// <summary>
    /// Immutable pair exposing DestString and ParameterControlProvider; the generic parameters are
    /// unconstrained, so any types may be supplied for either value.
    /// </summary>
    internal sealed class ConditionQueue<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 queryID;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 activeFont;
        [DebuggerHidden]
        public ConditionQueue(T0 queryID, T1 activeFont)
        {
            this.queryID = queryID;
            this.activeFont = activeFont;
        }
        public T0 DestString
        {
            get
            {
                return this.queryID;
            }
        }
        public T1 ParameterControlProvider
        {
            get
            {
                return this.activeFont;
            }
        }
        [DebuggerHidden]
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("{ DestString = ");
            stringBuilder.Append(this.queryID);
            stringBuilder.Append(", ParameterControlProvider = ");
            stringBuilder.Append(this.activeFont);
            stringBuilder.Append(" }");
            return stringBuilder.ToString();
        }
        [DebuggerHidden]
        public override bool Equals(object value)
        {
            ConditionQueue<T0, T1> conditionQueue = value as ConditionQueue<T0, T1>;
            return conditionQueue != null && EqualityComparer<T0>.Default.Equals(this.queryID, conditionQueue.queryID) && EqualityComparer<T1>.Default.Equals(this.activeFont, conditionQueue.activeFont);
        }
        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Only the seed differs from the other pair classes; because Equals already rejects
            // other holder types, the seed matters only for spreading hashes when different holder
            // types share one object-keyed collection.
            int num = 2112565545;
            num = -1521134295 * num + EqualityComparer<T0>.Default.GetHashCode(this.queryID);
            return -1521134295 * num + EqualityComparer<T1>.Default.GetHashCode(this.activeFont);
        }
    }
    /// <summary>
    /// Immutable pair exposing slave and index; it has no base class beyond object, so it cannot be
    /// passed where an EventArgs is required.
    /// </summary>
    internal sealed class ComponentEventArgs<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 queryID;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 activeFont;
        [DebuggerHidden]
        public ComponentEventArgs(T0 queryID, T1 activeFont)
        {
            this.queryID = queryID;
            this.activeFont = activeFont;
        }
        public T0 slave
        {
            get
            {
                return this.queryID;
            }
        }
        public T1 index
        {
            get
            {
                return this.activeFont;
            }
        }
        [DebuggerHidden]
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("{ slave = ");
            stringBuilder.Append(this.queryID);
            stringBuilder.Append(", index = ");
            stringBuilder.Append(this.activeFont);
            stringBuilder.Append(" }");
            return stringBuilder.ToString();
        }
        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // Comparison runs slave first, then index; a ComponentEventArgs compared with an
            // ActivityEventArgs holding the same values is unequal because the as cast fails.
            ComponentEventArgs<T0, T1> componentEventArgs = value as ComponentEventArgs<T0, T1>;
            return componentEventArgs != null && EqualityComparer<T0>.Default.Equals(this.queryID, componentEventArgs.queryID) && EqualityComparer<T1>.Default.Equals(this.activeFont, componentEventArgs.activeFont);
        }
        [DebuggerHidden]
        public override int GetHashCode()
        {
            int num = -947711088;
            num = -1521134295 * num + EqualityComparer<T0>.Default.GetHashCode(this.queryID);
            return -1521134295 * num + EqualityComparer<T1>.Default.GetHashCode(this.activeFont);
        }
    }  
    /// <summary>
    /// Immutable pair exposing curIndex and curBlock with the same value-equality contract as the
    /// other holders.
    /// </summary>
    internal sealed class ActivityEventArgs<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 queryID;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 activeFont;
        [DebuggerHidden]
        public ActivityEventArgs(T0 queryID, T1 activeFont)
        {
            this.queryID = queryID;
            this.activeFont = activeFont;
        }
        public T0 curIndex
        {
            get
            {
                return this.queryID;
            }
        }
        public T1 curBlock
        {
            get
            {
                return this.activeFont;
            }
        }
        [DebuggerHidden]
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("{ curIndex = ");
            stringBuilder.Append(this.queryID);
            stringBuilder.Append(", curBlock = ");
            stringBuilder.Append(this.activeFont);
            stringBuilder.Append(" }");
            return stringBuilder.ToString();
        }
        [DebuggerHidden]
        public override bool Equals(object value)
        {
            ActivityEventArgs<T0, T1> activityEventArgs = value as ActivityEventArgs<T0, T1>;
            return activityEventArgs != null && EqualityComparer<T0>.Default.Equals(this.queryID, activityEventArgs.queryID) && EqualityComparer<T1>.Default.Equals(this.activeFont, activityEventArgs.activeFont);
        }
        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Folds curIndex then curBlock from this class's seed; any change here must keep equal
            // instances hashing equally, so only components used in Equals may be included.
            int num = 984602557;
            num = -1521134295 * num + EqualityComparer<T0>.Default.GetHashCode(this.queryID);
            return -1521134295 * num + EqualityComparer<T1>.Default.GetHashCode(this.activeFont);
        }
    }

}
