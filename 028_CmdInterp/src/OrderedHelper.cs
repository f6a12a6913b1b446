/*
 * Two immutable holders that pair a header with value strings; the second also carries a width.
 * Each compares member by member through EqualityComparer.Default, so instances with equal fields
 * are equal and hash alike. Each prints its fields inside braces.
 */
#define TRACE
using System;
using System.Collections.Generic;
using System.Threading;
using System.Timers;
using PRIRORA.UtilsLib;
using Timer = System.Timers.Timer;
using TraceEventType = System.Diagnostics.TraceEventType;

namespace PRIRORA.CmdInterp
{
    sealed class StoreInfo<THeaderType, TStringInfoType>
    {
        public StoreInfo(THeaderType handlerCount, TStringInfoType generatorCollection)
        {
            this.handlerCount = handlerCount;
            this.generatorCollection = generatorCollection;
        }

        public THeaderType header { get { return handlerCount; } }
        public TStringInfoType valueStrings { get { return generatorCollection; } }

        public override bool Equals(object value)
        {
            // The cast yields null for null and for any other type, including another
            // instantiation of this class, so those compare unequal.
            var other_supreme = value as StoreInfo<THeaderType, TStringInfoType>;
            return other_supreme != null
                && EqualityComparer<THeaderType>.Default.Equals(this.handlerCount, other_supreme.handlerCount)
                && EqualityComparer<TStringInfoType>.Default.Equals(this.generatorCollection, other_supreme.generatorCollection);
        }

        public override int GetHashCode()
        {
            // The hash starts from a fixed seed, then for each field in order multiplies by a
            // constant and adds that field's hash. unchecked lets the products wrap instead of
            // throwing, and swapping the two values changes the result.
            int m_check_supreme = 1713651506;
            unchecked
            {
                m_check_supreme = m_check_supreme * -1521134295 + EqualityComparer<THeaderType>.Default.GetHashCode(this.handlerCount);
                m_check_supreme = m_check_supreme * -1521134295 + EqualityComparer<TStringInfoType>.Default.GetHashCode(this.generatorCollection);
            }
            return m_check_supreme;
        }

        public override string ToString()
        {
            // Doubled braces print as literal braces, and null fields print as empty text; header
            // 3 with valueStrings "a" gives "{ header = 3, valueStrings = a }".
            return string.Format(null, "{{ header = {0}, valueStrings = {1} }}", handlerCount?.ToString(), generatorCollection?.ToString());
        }

        private readonly THeaderType handlerCount;
        private readonly TStringInfoType generatorCollection;
    }

    sealed class AspectTree<THeaderType, TStringInfoType, TWidthType>
    {
        public AspectTree(THeaderType handlerCount, TStringInfoType generatorCollection, TWidthType userDataAvailable)
        {
            this.handlerCount = handlerCount;
            this.generatorCollection = generatorCollection;
            this.userDataAvailable = userDataAvailable;
        }

        public THeaderType header { get { return handlerCount; } }
        public TStringInfoType valueStrings { get { return generatorCollection; } }
        public TWidthType width { get { return userDataAvailable; } }

        public override bool Equals(object value)
        {
            // Like StoreInfo.Equals, with width compared as a third member; any mismatch, or a
            // different type, gives false.
            var other_supreme = value as AspectTree<THeaderType, TStringInfoType, TWidthType>;
            return other_supreme != null
                && EqualityComparer<THeaderType>.Default.Equals(this.handlerCount, other_supreme.handlerCount)
                && EqualityComparer<TStringInfoType>.Default.Equals(this.generatorCollection, other_supreme.generatorCollection)
                && EqualityComparer<TWidthType>.Default.Equals(this.userDataAvailable, other_supreme.userDataAvailable);
        }

        public override int GetHashCode()
        {
            // Same scheme as StoreInfo.GetHashCode with its own seed, folding in header,
            // valueStrings and width in that order.
            int m_check_supreme = 1762513860;
            unchecked
            {
                m_check_supreme = m_check_supreme * -1521134295 + EqualityComparer<THeaderType>.Default.GetHashCode(handlerCount);
                m_check_supreme = m_check_supreme * -1521134295 + EqualityComparer<TStringInfoType>.Default.GetHashCode(generatorCollection);
                m_check_supreme = m_check_supreme * -1521134295 + EqualityComparer<TWidthType>.Default.GetHashCode(userDataAvailable);
            }
            return m_check_supreme;
        }

        public override string ToString()
        {
            // A width of 5 adds ", width = 5" before the closing brace.
            return string.Format(null, "{{ header = {0}, valueStrings = {1}, width = {2} }}", handlerCount?.ToString(), generatorCollection?.ToString(), userDataAvailable?.ToString());
        }

        private readonly THeaderType handlerCount;
        private readonly TStringInfoType generatorCollection;
        private readonly TWidthType userDataAvailable;
    }
}
