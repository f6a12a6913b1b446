/*
 * Turns a cue manager mode into display text, either as one full name or as an array of legends.
 * Both methods check Options.IsBroadcastFamily first, and in that family Concert is shown as Show.
 * Hybrid and Theatre read the same in every family.
 */
using System;
using Options;

namespace PRIRORA.NetworkTypes
{
    public static class CueManagerModeHelper
    {
        /// <summary>
        /// Any value other than Concert or Hybrid, including a value outside the enum, falls to the
        /// default branch and reads as Theatre.
        /// </summary>
        public static String ToDescription ( this CueManagerMode cueManagerMode )
        {
            if ( Options.Options.IsBroadcastFamily )
            {
                //Broadcast uses different name for the cue mode called 'Concert'
                switch ( cueManagerMode )
                {
                case CueManagerMode.Concert:
                    return "Show";
                case CueManagerMode.Hybrid:
                    return "Hybrid";
                default:
                    return "Theatre";
                }
            }
            else
            {
                switch (cueManagerMode)
                {
                    case CueManagerMode.Concert:
                        return "Concert";
                    case CueManagerMode.Hybrid:
                        return "Hybrid";
                    default:
                        return "Theatre";
                }
            }
        }

        /// <summary>
        /// Returns the short legend first and the full name second. The exception is Broadcast
        /// Concert, which gives a one-element array holding only Show, so callers must not assume
        /// two entries. Each call builds a new array.
        /// </summary>
        public static String [] ToLegends ( this CueManagerMode cueManagerMode )
        {
            if ( Options.Options.IsBroadcastFamily )
            {
                //Broadcast uses different name for the cue mode called 'Concert'
                switch ( cueManagerMode )
                {
                case CueManagerMode.Concert:
                    return new String [] { "Show" };
                case CueManagerMode.Hybrid:
                    return new String [] { "Hybr", "Hybrid" };
                default:
                    return new String [] { "Thtr", "Theatre" };
                }
            }
            else
            {
                switch (cueManagerMode)
                {
                    case CueManagerMode.Concert:
                        return new String [] { "Cnrt", "Concert" };
                    case CueManagerMode.Hybrid:
                        return new String [] { "Hybr", "Hybrid" };
                    default:
                        return new String [] { "Thtr", "Theatre" };
                }
            }
        }
    }
}
