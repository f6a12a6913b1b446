/*
 * Three immutable generic pair classes that differ only in their property names, hash seed and
 * text output. Each takes both values in its constructor and keeps them in readonly fields, so a
 * pair never changes after it is built. Equality compares both values with the default comparer
 * for their types, and the hash code mixes both values from a per-class seed. These classes can
 * therefore serve as dictionary keys or set members. ToString shows both values by property name,
 * and the debugger display uses that text.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace AudioServer
{
    /// <summary>
    /// Immutable pair of values with value-based equality.
    /// </summary>
    /// <typeparam name="T0">Type of the first value.</typeparam>
    /// <typeparam name="T1">Type of the second value.</typeparam>
    [DebuggerDisplay("{ToString(),nq}")]
    internal sealed class DirectoryEventArgs<T0, T1>
    {
        /// <summary>
        /// Both values are stored exactly as given, and null is allowed for either one.
        /// </summary>
        [DebuggerHidden]
        public DirectoryEventArgs(T0 first, T1 second)
        {
            _first = first;
            _second = second;
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 _first;
        public T0 curIndex
        {
            get { return _first; }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 _second;
        public T1 curBlock
        {
            get { return _second; }
        }
        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // The "as" cast gives null for any other type, including the same class with different
            // type arguments. The class is sealed, so no subclass can be equal to it.
            DirectoryEventArgs<T0, T1> other = value as DirectoryEventArgs<T0, T1>;
            // EqualityComparer<T>.Default handles null values and uses IEquatable<T> when the type
            // provides it, so a pair holding two nulls equals another such pair.
            return other != null && EqualityComparer<T0>.Default.Equals(_first, other._first) && EqualityComparer<T1>.Default.Equals(_second, other._second);
        }
        [DebuggerHidden]
        public override int GetHashCode()
        {
            // The seed is multiplied by the constant, then each value's hash is added and
            // multiplied in turn, so swapping the two values usually changes the result. Only the
            // first product is marked unchecked; the later multiply and adds follow the project's
            // overflow-checking setting.
            return (unchecked(390405907 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(_first)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(_second);
        }
        /// <summary>
        /// Returns a <see cref="string"/> that represents the current object.
        /// </summary>
        [DebuggerHidden]
        public override string ToString()
        {
            // The doubled braces print literal braces, and a null value is formatted as an empty
            // string, so a pair of 1 and null prints "{ curIndex = 1, curBlock =  }".
            return string.Format(null, "{{ curIndex = {0}, curBlock = {1} }}", new object[]
            {
                (_first == null) ? null : _first.ToString(),
                (_second == null) ? null : _second.ToString()
            });
        }
    }
    /// <summary>
    /// Immutable pair of values with value-based equality.
    /// </summary>
    /// <typeparam name="T0">Type of the first value.</typeparam>
    /// <typeparam name="T1">Type of the second value.</typeparam>
    [DebuggerDisplay("{ToString(),nq}")]
    internal sealed class ToolbarConverter<T0, T1>
    {
        [DebuggerHidden]
        public ToolbarConverter(T0 first, T1 second)
        {
            _first = first;
            _second = second;
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 _first;
        public T0 slave
        {
            get { return _first; }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 _second;
        public T1 index
        {
            get { return _second; }
        }
        [DebuggerHidden]
        public override bool Equals(object value)
        {
            ToolbarConverter<T0, T1> other = value as ToolbarConverter<T0, T1>;
            return other != null && EqualityComparer<T0>.Default.Equals(_first, other._first) && EqualityComparer<T1>.Default.Equals(_second, other._second);
        }
        [DebuggerHidden]
        public override int GetHashCode()
        {
            // This uses the same mixing scheme as the other pairs but its own seed, so pairs of
            // different classes holding the same values usually hash differently.
            return (unchecked(-718961387 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(_first)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(_second);
        }
        /// <summary>
        /// Returns a <see cref="string"/> that represents the current object.
        /// </summary>
        [DebuggerHidden]
        public override string ToString()
        {
            return string.Format(null, "{{ slave = {0}, index = {1} }}", new object[]
            {
                (_first == null) ? null : _first.ToString(),
                (_second == null) ? null : _second.ToString()
            });
        }
    }
    /// <summary>
    /// Immutable pair of values with value-based equality.
    /// </summary>
    /// <typeparam name="T0">Type of the first value.</typeparam>
    /// <typeparam name="T1">Type of the second value.</typeparam>
    [DebuggerDisplay("{ToString(),nq}")]
    internal sealed class DeploymentToken<T0, T1>
    {
        [DebuggerHidden]
        public DeploymentToken(T0 first, T1 second)
        {
            _first = first;
            _second = second;
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 _first;
        public T0 Format
        {
            get { return _first; }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 _second;
        public T1 Legends
        {
            get { return _second; }
        }
        [DebuggerHidden]
        public override bool Equals(object value)
        {
            DeploymentToken<T0, T1> other = value as DeploymentToken<T0, T1>;
            return other != null && EqualityComparer<T0>.Default.Equals(_first, other._first) && EqualityComparer<T1>.Default.Equals(_second, other._second);
        }
        [DebuggerHidden]
        public override int GetHashCode()
        {
            // This is the same two-step mix as the other pairs, starting from this class's seed.
            return (unchecked(1509996889 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(_first)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(_second);
        }
        /// <summary>
        /// Returns a <see cref="string"/> that represents the current object.
        /// </summary>
        [DebuggerHidden]
        public override string ToString()
        {
            return string.Format(null, "{{ Format = {0}, Legends = {1} }}", new object[]
            {
                (_first == null) ? null : _first.ToString(),
                (_second == null) ? null : _second.ToString()
            });
        }
    }
}
