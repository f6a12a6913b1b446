/*
 * Immutable pair of two values with value equality, so two instances holding equal members compare
 * equal and hash alike. This lets the pair serve as a dictionary key or be used with Distinct and
 * grouping.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.TempestDante.IODevice
{
    internal sealed class FileOptionsMethodTree<T0, T1>
    {
        public T0 transparentIdentifier1 { get; }
        public T1 paramDrivers { get; }

        public FileOptionsMethodTree(T0 transparentIdentifier1, T1 paramDrivers)
        {
            this.transparentIdentifier1 = transparentIdentifier1;
            this.paramDrivers = paramDrivers;
        }

        public override bool Equals(object value)
        {
            // Only another instance of the same closed generic type can match. Members are
            // compared with their type's default comparer, so two nulls count as equal.
            return value is FileOptionsMethodTree<T0, T1> t &&
                   EqualityComparer<T0>.Default.Equals(transparentIdentifier1, t.transparentIdentifier1) &&
                   EqualityComparer<T1>.Default.Equals(paramDrivers, t.paramDrivers);
        }

        public override int GetHashCode()
        {
            return ((unchecked(1580477706 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(transparentIdentifier1)) * -1521134295) + EqualityComparer<T1>.Default.GetHashCode(paramDrivers);
        }

        public override string ToString()
        {
            return string.Format("{{ <>h__TransparentIdentifier1 = {0}, paramDrivers = {1} }}", transparentIdentifier1?.ToString(), paramDrivers?.ToString());
        }
    }
}
