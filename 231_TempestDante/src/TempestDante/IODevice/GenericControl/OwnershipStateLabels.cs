/*
 * Maps each ownership state to a pair of display labels, with Free returning the same array as
 * Own.
 */
using System;
using PRIRORA.TempestDante.JalveVik.Ownership;

namespace TempestDante.IODevice.GenericControl
{
    internal static class OwnershipStateLabels
    {
        /// <summary>
        /// Index 0 holds a four-character form, padded with a space where needed; index 1 holds the
        /// unpadded or full form.
        /// </summary>
        private static readonly string[] OwnLabels = new string[2]
  {
    "Own ",
    "Own"
  };
        private static readonly string[] TakeLabels = new string[2]
  {
    "Take",
    "Take"
  };
        private static readonly string[] ReleaseLabels = new string[2]
  {
    "Rel ",
    "Release"
  };
        private static readonly string[] FreeLabels = OwnLabels;

        public static string[] ToLabels(this OwnershipState state)
        {
            switch (state)
            {
                case OwnershipState.Free:
                    // The static array itself is returned, so writing into it changes the labels
                    // for every later call.
                    return FreeLabels;
                case OwnershipState.Own:
                    return OwnLabels;
                case OwnershipState.Take:
                    return TakeLabels;
                case OwnershipState.Release:
                    return ReleaseLabels;
                default:
                    // Any value other than the four handled states throws.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
