/*
 * Maps each ownership state to a pair of display labels through an extension method. The result is
 * one of three shared static arrays. Unnecessary reuses the Owned labels, and any state outside
 * the four handled ones throws.
 */
using PRIRORA.TempestDante.JalveVik.Ownership;
using System;

namespace TempestDante.IODevice.GenericControl
{
    internal static class IconFactoryDirectoryManager
    {
        /// <summary>
        /// In every array the first entry is four characters long, while the second may be longer,
        /// as in "Release".
        /// </summary>
        private static readonly string[] ownTexts =
        {
            "Own ",
            "Own"
        };

        private static readonly string[] takeTexts =
        {
            "Take",
            "Take"
        };

        private static readonly string[] releaseTexts =
        {
            "Rel ",
            "Release"
        };

        /// <summary>
        /// This is the same array instance as ownTexts, so Unnecessary and Owned return identical
        /// references.
        /// </summary>
        private static readonly string[] unnecessaryTexts = ownTexts;

        /// <summary>
        /// The returned arrays are shared static instances, so a caller that writes into one
        /// changes the labels for every later call.
        /// </summary>
        public static string[] DisconnectEditor(
                this OwnershipState state)
        {
            switch (state)
            {
                case OwnershipState.Unnecessary:
                { 
                    return unnecessaryTexts;
                }
                case OwnershipState.Owned:
                {
                    return ownTexts;
                }
                case OwnershipState.Requested:
                {
                    return takeTexts;
                }
                case OwnershipState.Releasing:
                {
                    return releaseTexts;
                }
                default:
                {
                    throw new ArgumentOutOfRangeException();
                }
            }
        }
    }
}
