using System;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    // This class is a light weight version of the crossfade settings class containing only
    // the minimum information required for the slimline cue.  Arefacts reduced include floats
    // and booleans. Stored as ints times 100.
    [DataContract]
    [ProtoContract]
    public class SlimlineCrossfadeSettings : ICloneable
    {
        #region Public Constants

        /// <summary>
        /// The defaults in seconds feed the centisecond constants below, so changing one here moves
        /// the value that ContainsDefaultValues compares against.
        /// </summary>
        public const double DefaultStartTimeSeconds = 0.0;
        public const double DefaultDurationSeconds = 0.0;
        public const double DefaultSwitchAtSeconds = 0.0;

        // Internal internal storage in centiseconds
        private const short DefaultStartTimeCentiseconds = (int)(DefaultStartTimeSeconds * 100.0);
        /// <summary>
        /// Each constant is cast to short, so a default above 327.67 seconds cannot be held and
        /// will not compile as a constant.
        /// </summary>
        private const short DefaultDurationCentiseconds = (int)(DefaultDurationSeconds * 100.0);
        private const short DefaultSwitchAtCentiseconds = (int)(DefaultSwitchAtSeconds * 100.0);
        /// <summary>
        /// A millisecond default is the centisecond default times ten, matching what the
        /// millisecond getters return for a stored value.
        /// </summary>
        public const int DefaultStartTimeMilliseconds = DefaultStartTimeCentiseconds * 10;
        public const int DefaultDurationMilliseconds = DefaultDurationCentiseconds * 10;
        public const int DefaultSwitchAtMilliseconds = DefaultSwitchAtCentiseconds * 10;

        #endregion

        #region private members
        /// <summary>
        /// Protobuf tags 1 to 3 identify these fields on the wire; renumbering them breaks messages
        /// exchanged with peers built against the current tags.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        private short m_startTimeCentiseconds;     // centiseconds
        [DataMember]
        [ProtoMember(2)]
        private short m_durationCentiseconds;      // centiseconds
        [DataMember]
        [ProtoMember(3)]
        private short m_switchAtCentiseconds;      // centiseconds
        #endregion private members

        /// <summary>
        /// This constructor required parameter-less constructor
        /// </summary>
        public SlimlineCrossfadeSettings()
        {
        }

        /// <summary>
        /// Acceptsd crossfade setting objects and converts to slimlined
        /// version.
        /// Note: Seconds are converted to centiseconds with round down.
        /// </summary>
        /// <param name="crossfadeSettings"></param>
        public SlimlineCrossfadeSettings(CrossfadeSettings crossfadeSettings)
        {
            // Each setter truncates toward zero, so 1.239 seconds becomes 123 centiseconds and
            // reads back as 1.23 seconds.
            StartTimeSeconds = crossfadeSettings.StartTime;
            DurationSeconds = crossfadeSettings.Duration;
            SwitchAtSeconds = crossfadeSettings.SwitchAt;
        } // SlimlineCrossfadeSettings=>/>

        /// <summary>
        /// Returns the value of the start time of the fade
        /// </summary>
        public int StartTimeMilliseconds           // millseconds
        {
            // Centiseconds times ten gives milliseconds, so 150 stored reads as 1500; the result
            // is always a multiple of ten.
            get { return (int)(m_startTimeCentiseconds * 10); }
        }

        /// <summary>
        /// Get the duration of the crossfade
        /// </summary>
        public int DurationMilliseconds         // milliseconds
        {
            get { return (int)(m_durationCentiseconds * 10); }
        }

        /// <summary>
        /// Get the trigger time of the autofollow
        /// </summary>
        public int SwitchAtMilliseconds         // milliseconds
        {
            get { return (int)(m_switchAtCentiseconds * 10); }
        }

        /// <summary>
        /// Set/Get crossfade start time in seconds.
        /// </summary>
        public double StartTimeSeconds
        {
            get
            {
                // Dividing by 100.0 keeps the fraction, so 123 centiseconds reads back as 1.23
                // seconds.
                return m_startTimeCentiseconds / 100.0; // centiseconds
            }
            set
            {
                // The cast to short truncates toward zero, so -0.019 becomes 0 and 2.999 becomes
                // 299; values beyond 327.67 seconds do not fit in a short.
                m_startTimeCentiseconds = (short)(double)((decimal)value * 100m);// centiseconds
            }
        }

        /// <summary>
        /// Set/Get crossfade duration in seconds
        /// </summary>
        public double DurationSeconds     // seconds
        {
            get
            {
                return m_durationCentiseconds / 100.0; // centiseconds
            }
            set
            {
                // centiseconds
                m_durationCentiseconds = (short)(double)((decimal)value * 100m); // centiseconds
            }
        }

        /// <summary>
        /// Set/Get Switch At time in seconds
        /// </summary>
        public double SwitchAtSeconds             // seconds
        {
            get
            {
                return m_switchAtCentiseconds / 100.0; // centiseconds
            }
            set
            {
                // centiseconds
                m_switchAtCentiseconds = (short)(double)((decimal)value * 100m);  // centiseconds
            }
        }

        public virtual object Clone()
        {
            // A shallow copy is enough because every field is a short.
            return MemberwiseClone(); // SubCrossfadeSettings is all value types
        }

        /// <summary>
        /// Determine the maximum crossfade time in milliseconds.  This is the maximum of
        /// the StartTime + Duration or the SwitchAt.
        /// </summary>
        /// <returns>Maximum crossfade delay in milliseconds</returns>
        public int GetMaxCrossfadeTimeMilliseconds()
        {
            // The shorts are promoted to int before adding, so the sum cannot overflow. For
            // example, start 50 plus duration 200 is 250, which beats a switch of 100 and returns
            // 2500 milliseconds.
            if ((m_startTimeCentiseconds + m_durationCentiseconds) >
                m_switchAtCentiseconds)
            {
                return (m_startTimeCentiseconds + m_durationCentiseconds) * 10; // milliseconds
            }
            else
            {
                // This branch also runs on a tie, which returns the same value either way.
                return m_switchAtCentiseconds * 10; // milliseconds
            }
        } // GetMaxCrossfadeTimeMilliseconds.>/>

        /// <summary>
        /// /return true if all of the settings contain default values
        /// </summary>
        public bool ContainsDefaultValues
        {
            get
            {
                // Compares the raw centisecond fields, so any setting that truncated to zero still
                // counts as a default.
                return (m_startTimeCentiseconds == DefaultStartTimeCentiseconds &&
                        m_durationCentiseconds == DefaultDurationCentiseconds &&
                        m_switchAtCentiseconds == DefaultSwitchAtCentiseconds);
            } // get!/>
        }

        /// <summary>
        /// Compares the filter values of one crossfade setting to another
        /// Primarily used to differentiate a custom fade i.e. all defaults
        /// for a filter set
        /// </summary>
        /// <param name="other">The other subfade settings instance</param>
        /// <returns>true if fields identical, false otherwise</returns>
        public bool FilterValuesMatch(SlimlineCrossfadeSettings other)
        {
            // A null other never matches, rather than throwing.
            if (other == null)
            {
                return false;
            }
            return m_durationCentiseconds == other.m_durationCentiseconds &&
                   m_startTimeCentiseconds == other.m_startTimeCentiseconds &&
                   m_switchAtCentiseconds == other.m_switchAtCentiseconds;
        }

        public override string ToString()
        {
            // Shows the raw centisecond values, not seconds.
            return "Start:" + m_startTimeCentiseconds + "cs Duration:" +
                   m_durationCentiseconds + "cs Switch@:" +
                   m_switchAtCentiseconds + "cs";
        }
    } // SubCrossfadeSettings>
} // NetworkTypes namespace/>
