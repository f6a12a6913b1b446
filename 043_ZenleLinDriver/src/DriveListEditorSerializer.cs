/*
 * Exposes a fixed sequence of two Id64 values, primary first and then secondary. An iterator
 * yields them, so every enumeration produces the same two values in that order.
 */
using System.Collections.Generic;
using SolteRen;
using PRIRORA.ZenleLin;

namespace ZenleLin.Driver
{
    internal static class DriveListEditorSerializer
    {
        /// <summary>
        /// Both ids are created once, when the type is initialized, and reused on every
        /// enumeration.
        /// </summary>
        private static readonly Id64 primaryId = new Id64(new byte[] { 0, 0, 0, 0, 6, 45, 21, 17 });
        private static readonly Id64 secondaryId = new Id64(new byte[] { 0, 0, 0, 0, 6, 45, 147, 33 });

        public static IEnumerable<Id64> PublishSelection
        {
            get
            {
                yield return DriveListEditorSerializer.primaryId;
                yield return DriveListEditorSerializer.secondaryId;
            }
        }
    }
}
