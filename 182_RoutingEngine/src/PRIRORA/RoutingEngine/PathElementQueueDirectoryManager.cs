/*
 * Two immutable pair types with value equality, each holding two values fixed at construction.
 * Both compare and hash their fields with the default comparers, so two instances with equal
 * contents are interchangeable as keys. PathQueueDirectoryManager names its values route and
 * sourceAddress. StubQueueDirectoryManager reads its first value through the method al and its
 * second through destAddress.
 */
using System;
using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    sealed class PathQueueDirectoryManager<T0, T1>
    {
        private readonly T0 first;
        private readonly T1 second;

        public PathQueueDirectoryManager(T0 first, T1 second)
        {
            this.first = first;
            this.second = second;
        }
        public T0 route { get=>first; }
        public T1 sourceAddress { get=>second; }

        public override bool Equals(object value) =>
            value is PathQueueDirectoryManager<T0, T1> other &&
            EqualityComparer<T0>.Default.Equals(first, other.first) &&
            EqualityComparer<T1>.Default.Equals(second, other.second);
        /// <summary>
        /// Equal pairs hash alike because both fields go through the comparers Equals uses.
        /// </summary>
        public override int GetHashCode() =>
            (unchecked(-1770956012 * -1521134295 + EqualityComparer<T0>.Default.GetHashCode(first)) * -1521134295 + 
            EqualityComparer<T1>.Default.GetHashCode(second));
        public override string ToString() => 
            $"{{ route = {first}, sourceAddress = {second} }}";
    }

    sealed class StubQueueDirectoryManager<T0, T1>
    {
        private readonly T0 first;
        private readonly T1 second;

        public StubQueueDirectoryManager(T0 first, T1 second)
        {
            this.first = first;
            this.second = second;
        }
        /// <summary>
        /// The first value is read through a method, not a property, unlike destAddress.
        /// </summary>
        public T0 al() => first;
        public T1 destAddress { get=>second; }

        public override bool Equals(object value) =>
            value is StubQueueDirectoryManager<T0, T1> other &&
            EqualityComparer<T0>.Default.Equals(first, other.first) &&
            EqualityComparer<T1>.Default.Equals(second, other.second);
        public override int GetHashCode() =>
            (unchecked(-678130487 * -1521134295 + EqualityComparer<T0>.Default.GetHashCode(first)) * -1521134295 + 
            EqualityComparer<T1>.Default.GetHashCode(second));
        /// <summary>
        /// The label printed for the first field differs from its accessor al, so text from
        /// ToString does not match the member names.
        /// </summary>
        public override string ToString() => 
            $"{{ <>h__TransparentIdentifier0 = {first}, destAddress = {second} }}";
    }
}
