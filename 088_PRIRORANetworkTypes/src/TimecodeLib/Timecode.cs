using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Globalization;
using ProtoBuf;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.NetworkTypes.OutputActionLib;

namespace PRIRORA.NetworkTypes.TimecodeLib
{
    /// <summary>
    /// Class to model timecode in HH:MM:SS:FF. Takes into account Drop Frame
    /// </summary>
    [DataContract, ProtoContract]
    public class Timecode : IInputActionData, IComparable, IOutputActionData, ICloneable
    {
        /// <summary>
        /// Only the frame number is stored; the rate is not, so the same Timecode reads differently
        /// at different rates.
        /// </summary>
        [DataMember, ProtoMember(1)]
        private int m_frameNumber;
        
        /// <summary>
        /// Only use for protobuff serialisation
        /// </summary>
        private Timecode()
        {
        }

        /// <summary>
        /// Creates timecode from the given parts
        /// </summary>
        /// <param name="frameRate">The frame rate to use for the timcode's calculations</param>
        /// <param name="hours">Either 0-23. Any number above this range will be clipped</param>
        /// <param name="minutes">Either 0-59. Any number above this range will be clipped</param>
        /// <param name="seconds">Either 0-59. Any number above this range will be clipped</param>
        /// <param name="frames">Either 0-23 for 24fps, 0-24 for 25fps or 0-29 for 30fps. Any number above this range will be clipped</param>
        public Timecode(CFrameRate frameRate, byte hours, byte minutes, byte seconds, byte frames)
        {
            // Assert only; a null rate still fails on first use inside Set.
            PRIRORA.UtilsLib.PriroraAssert.Assert(frameRate != null);
            Set(frameRate, hours, minutes, seconds, frames);
        }

        /// <summary>
        /// Creates timecode from a colon delimited string if time of form HH:MM:SS:FF
        /// </summary>
        /// <param name="frameRate">The frame rate to use for the timcode's calculations</param>
        /// <param name="timeAsString">Colon delimited time of form HH:MM:SS:FF</param>
        public Timecode(CFrameRate frameRate, string timeAsString)
        {
            PRIRORA.UtilsLib.PriroraAssert.Assert(frameRate != null);
            var parts = timeAsString.Split(':');
            // The length check rejects strings longer than "HH:MM:SS:FF"; each part must parse as
            // a byte, else Convert throws.
            if (timeAsString.Length>11 || parts.Length != 4)
            {
                throw new ArgumentException("Invalid Timecode format. Time must be colon delimted time of form HH:MM:SS:FF",
                    "timeAsString");
            }
            Set(frameRate,Convert.ToByte(parts[0], CultureInfo.InvariantCulture), Convert.ToByte(parts[1], CultureInfo.InvariantCulture),
                Convert.ToByte(parts[2], CultureInfo.InvariantCulture), Convert.ToByte(parts[3], CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// A Timecode is sent as one number, its frame number.
        /// </summary>
        public IEnumerable<int> Numbers
        {
            get
            {
                yield return 1; // a Timecode is sent as a single number, namely its framenumber
            }
        }

        public int FrameNumber
        {
            get { return m_frameNumber; }
        }

        /// <summary>
        /// Sets timecode parts
        /// </summary>
        public void Set(CFrameRate frameRate, byte hours, byte minutes, byte seconds, byte frames)
        {
            // Out-of-range parts are clipped, not rejected.
            ValidateTimecode(frameRate, hours, minutes, seconds, frames);
        }

        /// <summary>
        /// Clips a max byte value to limit
        /// </summary>
        /// <param name="val">The value to clip</param>
        /// <param name="limit">The maximum allowed value</param>
        /// <returns>The value, no greater than limit</returns>
        private static byte Clip(byte val, byte limit)
        {
            return (val>limit) ? limit : val;
        }

        /// <summary>
        /// This checks for valid timecode but does not check for insertion of invalid timecode,
        /// Valid means the timecode could be produced by time actually passing whereas invalid
        /// timecodes could be inserted straight from user input. DF frame number are somewhere
        /// between the two as they cannot be produced by time passing.
        /// </summary>
        private void ValidateTimecode(CFrameRate frameRate, byte hours, byte minutes, byte seconds, byte frames)
        {
            hours = Clip(hours, 23);
            minutes = Clip(minutes, 59);
            seconds = Clip(seconds, 59);
            // Frames are clipped to rate minus one, e.g. 24 for 25 fps.
            frames = Clip(frames, (byte)(frameRate.FrameRate - 1));

            //00:01:00:00 is not a valid timecode for 30fps DF as frames below DropFramesPerMin cannot start a timecode minute that is not a multiple of ten.
            //Change timecode to the last frame of the previous minute in this case
            if (frameRate.IsDropFrame && (minutes % 10 != 0) && seconds == 0 && frames < frameRate.DropFramesPerMin)
            {
                minutes--;
                seconds = 59;
                frames = (byte)(frameRate.FrameRate - 1);
            }
            // The rate is used only here; it is not kept in the object.
            FrameNumberFromTime(frameRate, hours, minutes, seconds, frames);
        }

        /// <summary>
        /// Calculate the frame number from the given time
        /// </summary>
        private void FrameNumberFromTime(CFrameRate frameRate, byte hours, byte minutes, byte seconds, byte frames)
        {
            //(framesPerHour * hours) + (framesPerMin*minutes) + (framesPerSecond*seconds) + frames = FrameNumber
            m_frameNumber = frameRate.FrameRate * 60 * 60 * hours + frameRate.FrameRate * 60 * minutes + frameRate.FrameRate * seconds + frames;
            if (frameRate.IsDropFrame)
            {
                var dropFrames = frameRate.DropFramesPerMin;
                //number to subtract from the frame number based on drop frame timeing (See @30fps equation)
                //numberOfMinutes=Minutes+(Hours*60)
                //FrameNumberToSubtract=DropFramesPerMin*((numberOfMinutes)-numberOfMinutes/10)
                var numberOfMinutes = 60 * hours + minutes;
                // 30 DF at 00:10:00:00: 18000 - 2*(10-1) = 17982, matching one ten-minute block.
                m_frameNumber = m_frameNumber - dropFrames * (numberOfMinutes - numberOfMinutes / 10);
            }

        }

		/// <summary>
		/// Timecode plays forward one frame
		/// </summary>
        public void ForwardOneFrame()
        {
            // No upper bound; going past a day is not wrapped.
            m_frameNumber++;
        }

		/// <summary>
		/// Timecode plays back one frame
		/// </summary>
        public void BackOneFrame()
        {
            // Stops at zero so the frame number never goes negative.
            if (m_frameNumber == 0)
            {
                return;
            }
            m_frameNumber--;
        }

		/// <summary>
		///  Returns true if the given object is equal to this object. The frame rate arguement is not taken into account
		/// </summary>
		/// <param name="obj">The object to be compared with this object</param>
		/// <returns>True if objects are reference equal or equal by value. False otherwise.</returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            var p = obj as Timecode;
            if (p == null)
            {
                return false;
            }
            // The operator compares frame numbers only, so timecodes made at different rates can
            // compare equal.
            return this == p;
        }

		/// <summary>
		/// Returns true if the given Timecode is equal to this Timecode. The frame rate arguement is not taken into account
		/// </summary>
		/// <param name="p">The Timecode to be compared with this Timecode</param>
		/// <returns>True if Timecodes are reference equal or equal by value. False otherwise.</returns>
        public bool Equals(Timecode p)
        {
            if (p == null)
            {
                return false;
            }

            // Optimization for a common success case.
            if (ReferenceEquals(this, p))
            {
                return true;
            }

            return (FrameNumber == p.FrameNumber);
        }

        /// <summary>
        /// Get the hash code
        /// </summary>
        /// <returns>The hash code</returns>
        public override int GetHashCode()
        {
            // Consistent with equality, which uses only the frame number.
            return FrameNumber.GetHashCode();
        }
        

        /// <summary>
        /// Duplicates the Timecode.
        /// </summary>
        /// <returns>Duplicated Timecode</returns>
		public object Clone()
		{
			// Shallow copy is enough as the only field is an int.
			return (Timecode)MemberwiseClone();
		}

        /// <summary>
        /// Checks for equality between Timecodes
        /// </summary>
        /// <param name="a">A Timecode to be compared</param>
        /// <param name="b">A Timecode to be compared</param>
        /// <returns>True if Timecodes are equal. False otherwise</returns>
        public static bool operator ==(Timecode a, Timecode b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }
            if ((object)a == null || (object)b == null)
            {
                return false;
            }
            return a.FrameNumber==b.FrameNumber;
        }
        
        /// <summary>
        /// Checks for inequality between Timecodes
        /// </summary>
        /// <param name="a">A Timecode to be compared</param>
        /// <param name="b">A Timecode to be compared</param>
        /// <returns>True if Timecodes are unequal. False otherwise</returns>
        public static bool operator !=(Timecode a, Timecode b)
        {
            return !(a==b);
        }

        /// <summary>
        /// Checks for equality or greater than between Timecodes
        /// </summary>
        /// <param name="a">A Timecode to be compared</param>
        /// <param name="b">A Timecode to be compared</param>
        /// <returns>True if a is equal or greater than b. False otherwise</returns>
        public static bool operator >=(Timecode a, Timecode b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }

            if ((object)a==null || (object)b==null)
            {
                return false;
            }
            // Nulls make every ordering operator false, so a >= b and a < b can both be false.
            return a == b || a > b;
        }
        
        /// <summary>
        /// Checks for eqaulity or less than between Timecodes
        /// </summary>
        /// <param name="a">A Timecode to be compared</param>
        /// <param name="b">A Timecode to be compared</param>
        /// <returns>True if a is equal or less than b. False otherwise</returns>
        public static bool operator <=(Timecode a, Timecode b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }

            if ((object)a==null || (object)b==null)
            {
                return false;
            }
            return a == b || a < b;
        }

        /// <summary>
        /// Check if a is greater than b
        /// </summary>
        /// <param name="a">A Timecode to be compared</param>
        /// <param name="b">A Timecode to be compared</param>
        /// <returns>True if a is greater than b. False otherwise</returns>
        public static bool operator >(Timecode a, Timecode b)
        {
            if ((object)a==null || (object)b==null)
            {
                return false;
            }
            return a.FrameNumber>b.FrameNumber;
        }

        /// <summary>
        /// Check if a is less than b
        /// </summary>
        /// <param name="a">A Timecode to be compared</param>
        /// <param name="b">A Timecode to be compared</param>
        /// <returns>True if a is less than b. False otherwise</returns>
        public static bool operator <(Timecode a, Timecode b)
        {
            if ((object)a == null || (object)b == null)
            {
                return false;
            }
            return a.FrameNumber < b.FrameNumber;
        }
        
        /// <summary>
        /// Compare this object to another objet. Useful for sorting and implements the IComparable interface
        /// </summary>
        /// <param name="obj">An object to compare this object to</param>
        /// <returns>1 if obj not valid. 0 if same. positive for greater. negative for less than</returns>
        public int CompareTo(object obj)
        {
            //Test for null
            if (obj == null)
            {
                return 1;
            }

            //Test for the  same class
            var otherTimecode = obj as Timecode;
            if ((object)otherTimecode == null)
            {
                return 1;
            }
            // Subtraction is safe from overflow since frame numbers stay non-negative and within a
            // day's range in normal use; a null or non-Timecode sorts before this one.
            return (FrameNumber - otherTimecode.FrameNumber);
        }

        /// <summary>
        /// Helper method
        /// </summary>
        /// <returns>The timecode in milliseconds at the given frame rate</returns>
        public int ToMilliseconds(CFrameRate frameRate)
        {
            // The result depends on the rate passed, since the frame number carries none.
            return new TimeFromTimecode(frameRate,this).ToMilliseconds();
        }

        /// <summary>
        /// Pretty print timecode in HH:MM:SS:FF
        /// </summary>
        /// <returns>The timecode at 25fps</returns>
        public override string ToString()
        {
            // Always formatted at 25 fps, whatever rate built the timecode.
            return new TimeFromTimecode(new CFrameRate(eFrameRate.FPS25),this).ToString();
        }

        /// <summary>
        /// Pretty print timecode in HH:MM:SS:FF
        /// </summary>
        /// <returns>The timecode at the given frame rate</returns>
        public string ToString(eFrameRate frameRate)
        {
            // Throws for combined or unknown enum values, via the CFrameRate constructor.
            return new TimeFromTimecode(new CFrameRate(frameRate), this).ToString();
        }

        [OnDeserializing]
        void OnDeserializing(StreamingContext context)
        {
        }

        [OnDeserialized]
        void OnDeseriaised(StreamingContext context)
        {

        }
    }
}
