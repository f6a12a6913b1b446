/*
 * Describes an LED by its status plus a main and an alternate colour, and hands out one shared
 * instance per combination through Create, which packs the three enums into an integer key for a
 * locked cache. The static status fields such as On and Off are pre-made entries of that cache.
 * Equality and hashing use the same three fields and the exact runtime type, so an interned
 * instance and a separately constructed one with equal fields still compare equal.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// This event is used to set an LED, or to request the current state of an LED
    /// </summary>
    [DataContract, ProtoContract, Serializable]
    [ProtoInclude(100, typeof(CustomStringLedValueEventArgs))]
    public class LedValueEventArgs : ValueEventArgs
    {
        //-----------------------------------------------------------------------------------------
        // Global and cached instances
        //-----------------------------------------------------------------------------------------

        /// <summary>
        /// Backing store for interned instances
        /// </summary>
        private static readonly Dictionary<int, LedValueEventArgs> s_internCache = new Dictionary<int, LedValueEventArgs>();

        /// <summary>
        /// These rely on s_internCache being declared above them, because static initializers run
        /// in textual order and Create would otherwise find the cache null.
        /// </summary>
        public static readonly LedValueEventArgs Off =
            Create(LedStatus.Off, LedColourType.NotSet, LedColourType.NotSet);

        public static readonly LedValueEventArgs On =
            Create(LedStatus.On, LedColourType.NotSet, LedColourType.NotSet);

        public static readonly LedValueEventArgs Flash =
            Create(LedStatus.Flash, LedColourType.NotSet, LedColourType.NotSet);

        public static readonly LedValueEventArgs FastFlash =
            Create(LedStatus.FastFlash, LedColourType.NotSet, LedColourType.NotSet);

        public static readonly LedValueEventArgs Dim =
            Create(LedStatus.Dim, LedColourType.NotSet, LedColourType.NotSet);

        public static readonly LedValueEventArgs Pulse =
            Create(LedStatus.Pulse, LedColourType.NotSet, LedColourType.NotSet);

        public static readonly LedValueEventArgs FastPulse =
            Create(LedStatus.FastPulse, LedColourType.NotSet, LedColourType.NotSet);

        //-----------------------------------------------------------------------------------------
        // Auto Custom Properties
        //-----------------------------------------------------------------------------------------
        [DataMember, ProtoMember(1)]
        private readonly LedStatus m_ledStatus;
        /// <summary>
        /// The fields are readonly, which is what lets one interned instance be handed to many
        /// callers.
        /// </summary>
        [DataMember, ProtoMember(2)]
        private readonly LedColourType m_mainColour;
        [DataMember, ProtoMember(3)]
        private readonly LedColourType m_altColour;

        //-----------------------------------------------------------------------------------------
        // Properties
        //-----------------------------------------------------------------------------------------

        public LedStatus LedStatus
        {
            get { return m_ledStatus; }
        }

        public LedColourType MainColour
        {
            get { return m_mainColour; }
        }

        public LedColourType AltColour
        {
            get { return m_altColour; }
        }

        /// <summary>
        /// Only Create consults the cache; the protected and parameterless constructors produce
        /// uncached instances. The cache keeps every distinct combination it has seen for the life
        /// of the process.
        /// </summary>
        public static LedValueEventArgs Create(
            LedStatus ledStatus,
            LedColourType mainColour = LedColourType.NotSet,
            LedColourType altColour = LedColourType.NotSet)
        {
            // Hash the inputs into a key
            var key = GetHashCode(ledStatus, mainColour, altColour);

            LedValueEventArgs interned;

            // Lookup and add happen under one lock, so two threads asking for the same new
            // combination get a single instance and Dictionary.Add never meets a duplicate key.
            lock (s_internCache)
            {
                if (s_internCache.TryGetValue(key, out interned))
                {
                    return interned;
                }

                var newInstance = new LedValueEventArgs(ledStatus, mainColour, altColour);
                s_internCache.Add(key, newInstance);
                return newInstance;
            }
        }

        /// <summary>
        /// Protected so subclasses can add state; instances made this way bypass the cache.
        /// </summary>
        protected LedValueEventArgs(LedStatus ledStatus, LedColourType mainColour, LedColourType altColour)
        {
            m_ledStatus = ledStatus;
            m_mainColour = mainColour;
            m_altColour = altColour;
        }

        /// <summary>
        /// Construct an off LED event
        /// MUST react to the null value, so that rebind & preparation work
        /// </summary>
        public LedValueEventArgs()
        {
        }

        public override string ToString()
        {
            return base.ToString() + " " + LedStatus + " " + MainColour + " "  + AltColour;
        }

        public override string ToDisplayString()
        {
            // Any other status, including Flash, Dim and Pulse, displays as On.
            if (LedStatus == LedStatus.Off || LedStatus == LedStatus.NotSet)
                return "Off";

            return "On";
        }

        /// <summary>
        /// Compares the status and both colours without calling base.Equals, after an exact type
        /// check that stops a subclass from matching its base.
        /// </summary>
        public bool Equals(LedValueEventArgs other)
        {
            if (other == null)
                return false;

            if (other.GetType() != GetType())
                return false;

            if (!LedStatus.Equals(other.LedStatus))
                return false;

            if (!MainColour.Equals(other.MainColour))
                return false;

            if (!AltColour.Equals(other.AltColour))
                return false;

            return true;
        }

        public override bool Equals(object obj)
        {
            if (obj == this)
                return true;

            return Equals(obj as LedValueEventArgs);
        }

        public override int GetHashCode()
        {
            // Shares the cache-key formula, so equal instances produce equal hashes.
            return GetHashCode(LedStatus, MainColour, AltColour);
        }

        private static int GetHashCode(
            LedStatus ledStatus,
            LedColourType mainColour,
            LedColourType altColour)
        {
            // Each enum is truncated to a byte and placed in its own byte of the key: if the
            // status, main colour and alternate colour are 2, 3 and 1 as bytes, the key is 2 |
            // 0x300 | 0x10000 = 0x010302.
            return
                // 0x000000FF
                (byte)ledStatus |

                // 0x0000FF00
                ((byte)mainColour << 8) |

                // 0x00FF0000
                ((byte)altColour << 16);
        }
    }
}
