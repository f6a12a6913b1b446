/*
 * Maps an ownership state to a pair of labels: a four-character short form first, then a full
 * word. Idle and IACommandsPending both get the "Own" pair. Any state not listed throws
 * ArgumentOutOfRangeException. The arrays returned are shared static instances, so callers must
 * not write into them.
 */
using System;
using PRIRORA.TempestDante.JalveVik.Ownership;

namespace TempestDante.IODevice.GenericControl
{
    static class OwnershipStateExtensions
    {
        static readonly string[] OwnLabels = {"Own ", "Own" };
        static readonly string[] TakeLabels = { "Take", "Take" };
        static readonly string[] ReleaseLabels = { "Rel ", "Release" };
        /// <summary>
        /// IdleLabels is the same array object as OwnLabels, not a copy.
        /// </summary>
        static readonly string[] IdleLabels = OwnLabels;

        public static string[] FormatLine(this OwnershipState state)
        {
            switch (state)
            {
                case OwnershipState.Idle:
                    return IdleLabels;
                case OwnershipState.IACommandsPending:
                    return OwnLabels;
                case OwnershipState.AcquireRequired:
                    return TakeLabels;
                case OwnershipState.ReleaseRequired:
                    return ReleaseLabels;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
