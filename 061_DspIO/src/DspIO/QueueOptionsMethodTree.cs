/*
 * An immutable, sealed generic pair of a source and routes, built the same way as the dest pair.
 * Equals checks both fields with the default comparers. GetHashCode mixes them from a different
 * seed constant. ToString names the fields source and routes.
 */
using System;
using PRIRORA.DspIO;
using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;

namespace DspIO
{
    internal sealed class QueueOptionsMethodTree<T0, T1>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)] private readonly T0 sourceValue;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)] private readonly T1 routesValue;
        [System.Diagnostics.DebuggerHidden]
        public QueueOptionsMethodTree(T0 source, T1 routes)
        {
            this.sourceValue = source;
            this.routesValue = routes;
        }
        public T0 source => sourceValue;
        public T1 routes => routesValue;
        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            // Only another instance of this exact closed type can be equal; a dest pair with the
            // same values is not.
            QueueOptionsMethodTree<T0, T1> other = value as QueueOptionsMethodTree<T0, T1>;
            return other != null &&
                System.Collections.Generic.EqualityComparer<T0>.Default.Equals(sourceValue, other.sourceValue) &&
                System.Collections.Generic.EqualityComparer<T1>.Default.Equals(routesValue, other.routesValue);
        }
        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // Hashing works as in the dest pair but starts from its own seed. It depends on field
            // order, and a null field adds the default comparer's hash for null.
            return (unchecked(2101855889 * -1521134295) + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(sourceValue))
                * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(routesValue);
        }
        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            // Produces text such as "{ source = a, routes = b }", with null fields shown as empty.
            return string.Format(null, "{{ source = {0}, routes = {1} }}", sourceValue?.ToString(), routesValue?.ToString());
        }
    }
}
