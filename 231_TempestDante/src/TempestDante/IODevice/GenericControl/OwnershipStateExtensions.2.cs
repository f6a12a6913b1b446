/*
 * Maps an ownership state to a pair of button label strings held in static arrays, so each call
 * for a state returns the same array instance. None and Self both get the Own labels, Unavailable
 * gets Take and OtherInstance gets Release; any other enum value throws
 * ArgumentOutOfRangeException.
 */
using PRIRORA.TempestDante.JalveVik.Ownership;
using System;
using Ownership = PRIRORA.TempestDante.JalveVik.Ownership.OwnershipState;

namespace TempestDante.IODevice.GenericControl
{
    static class OwnershipStateExtensions
    {
        /// <summary>
        /// In each pair the first entry is four characters long, padding Own and shortening
        /// Release, while the second is the full word.
        /// </summary>
        private static readonly String[] OwnLabels = {"Own ", "Own"};
        private static readonly String[] TakeLabels = { "Take", "Take" };
        private static readonly String[] ReleaseLabels = { "Rel ", "Release"};
        private static readonly String[] NoneLabels = OwnLabels;
        public static String[] GetButtonLabels( this Ownership state ) 
        {
            switch( state )
            {
                case Ownership.None:
                    return NoneLabels;
                case Ownership.Self:
                    return OwnLabels;
                case Ownership.Unavailable:
                    return TakeLabels;
                case Ownership.OtherInstance:
                    return ReleaseLabels;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

    } // class
}
