/*
 * An immutable pair of two values of any types with value equality, exposing them as left and
 * right. Equals and GetHashCode both use each type's default equality comparer, so two pairs with
 * equal components are equal and hash alike.
 */
namespace PRIRORA.GenericFunctionLib
{
    sealed class DialogGroupAttribute<T0, T1>

    {
        /// <summary>
        /// The debugger hides both fields; their values still show through left and right.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        readonly T0 handlerCount;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        readonly T1 generatorList;

        [System.Diagnostics.DebuggerHidden]
        public DialogGroupAttribute(T0 handlerCount, T1 generatorList)
        {
            this.handlerCount = handlerCount; this.generatorList = generatorList;
        }

        public T0 left => handlerCount;
        public T1 right => generatorList;

        /// <summary>
        /// This is false for null or for any other type, including pairs with different type
        /// arguments.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value) =>
                value is DialogGroupAttribute<T0, T1> g &&
                       System.Collections.Generic.EqualityComparer<T0>.Default.Equals(handlerCount, g.handlerCount) &&
                       System.Collections.Generic.EqualityComparer<T1>.Default.Equals(generatorList, g.generatorList);

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode() =>
            unchecked(-674265753 * -1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(handlerCount)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(generatorList);

        [System.Diagnostics.DebuggerHidden]
        public override string ToString() => $"{{ {nameof(left)} = {handlerCount}, {nameof(right)} = {generatorList} }}";
    }
}
