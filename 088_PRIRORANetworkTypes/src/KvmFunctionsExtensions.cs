/*
 * Answers, by membership in two fixed sets, whether a KVM screen routing puts Internal1 on the
 * left screen or Internal2 on the right. Internal1LeftInternal2Right and
 * Internal1LeftInternal2RightExtPc1 appear in both sets, so both checks can be true for the same
 * value.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace PRIRORA.NetworkTypes
{
    public static class KvmFunctionsExtensions
    {
        /// <summary>
        /// Any KvmFunctions value not listed here yields false from LeftScreenIsInternal1.
        /// </summary>
        private static readonly HashSet<KvmFunctions> s_leftIsInternal1Set = new HashSet<KvmFunctions>()
        {
            KvmFunctions.Internal1LeftInternal2Right,
            KvmFunctions.Internal1LeftAuxScreenRight,
            KvmFunctions.Internal1LeftUserPc1WithTouchRight,
            KvmFunctions.Internal1LeftUserPc2WithTouchRight,
            KvmFunctions.Internal1LeftInternal2RightExtPc1
        };

        private static readonly HashSet<KvmFunctions> s_rightIsInternal2Set = new HashSet<KvmFunctions>()
        {
            KvmFunctions.Internal1LeftInternal2Right,
            KvmFunctions.UserPc2WithTouchLeftInternal2Right,
            KvmFunctions.AuxScreenLeftInternal2Right,
            KvmFunctions.UserPc1WithTouchLeftInternal2Right,
            KvmFunctions.Internal1LeftInternal2RightExtPc1
        };

        /// <summary>
        /// Both checks are HashSet lookups on static sets that are built once when the type is
        /// initialised.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool LeftScreenIsInternal1(this KvmFunctions kvmFunction) => s_leftIsInternal1Set.Contains(kvmFunction);


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool RightScreenIsInteral2(this KvmFunctions kvmfunction) => s_rightIsInternal2Set.Contains(kvmfunction);
    }
}
