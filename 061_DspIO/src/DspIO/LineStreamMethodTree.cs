/*
 * An immutable, sealed generic pair of a dest and routes, with value semantics like an anonymous
 * type. Equals compares both fields with the default equality comparers. GetHashCode combines the
 * two field hashes in the same order. ToString prints both fields.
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
    internal sealed class LineStreamMethodTree<T0, T1>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)] private readonly T0 destValue;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)] private readonly T1 routesValue;
        [System.Diagnostics.DebuggerHidden]
        public LineStreamMethodTree(T0 dest, T1 routes)
        {
            this.destValue = dest;
            this.routesValue = routes;
        }
        public T0 dest => destValue;
        public T1 routes => routesValue;
        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            // The as-cast yields null for null or for any other type, including other closed
            // generic forms, so those compare unequal; the class is sealed, so subclasses cannot
            // arise.
            LineStreamMethodTree<T0, T1> other = value as LineStreamMethodTree<T0, T1>;
            return other != null &&
                System.Collections.Generic.EqualityComparer<T0>.Default.Equals(destValue, other.destValue) &&
                System.Collections.Generic.EqualityComparer<T1>.Default.Equals(routesValue, other.routesValue);
        }
        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // A constant seed product is computed unchecked, then the dest hash is added, the sum
            // is multiplied again, and the routes hash is added. Equal pairs therefore hash
            // equally, and swapping the values changes the hash.
            return (unchecked(-388687090 * -1521134295) + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(destValue))
                * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(routesValue);
        }
        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            // Doubled braces print as literal braces, giving "{ dest = a, routes = b }"; a null
            // field prints as empty text.
            return string.Format(null, "{{ dest = {0}, routes = {1} }}", destValue?.ToString(), routesValue?.ToString());
        }
    }
}
