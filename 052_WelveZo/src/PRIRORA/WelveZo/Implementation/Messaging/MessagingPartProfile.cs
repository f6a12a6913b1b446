/*
 * Works out, from a decoded header, whether a message is one part of a multipart sequence, whether
 * it is the last part, and which multipart id groups it.
 */
using System;
using PRIRORA.WelveZo.Implementation;

namespace PRIRORA.WelveZo.Implementation.Messaging
{
    public struct MessagingPartProfile
    {
        public readonly Boolean IsFromMultiPart;
        public readonly Boolean IsFinalPart;
        public readonly UInt32 MultiPartId;

        internal MessagingPartProfile(MessageHeader header)
        {
            this.IsFromMultiPart = header.MultiPartTotal != 0;
            // A header total of zero marks a single-part message, which is never final; with a
            // total of 3, only the part at index 2 is final.
            this.IsFinalPart = this.IsFromMultiPart && header.MultiPartIndex == header.MultiPartTotal - 1;
            this.MultiPartId = header.MultiPartId;
        }
    }
}
