/*
 * Pairs a multipart id with the number of parts in its sequence; None, with both values zero,
 * stands for a message that is not split.
 */
using System;

namespace PRIRORA.WelveZo.Implementation.Messaging
{
    public struct MultiPartMessagingId
    {
        public readonly UInt32 Id;
        public readonly UInt32 Total;

        public MultiPartMessagingId(UInt32 id , UInt32 total)
        {
            this = new MultiPartMessagingId();
            this.Id = id;
            this.Total = total;
        }

        public static readonly MultiPartMessagingId None = new MultiPartMessagingId( 0 , 0 );
    }
}
