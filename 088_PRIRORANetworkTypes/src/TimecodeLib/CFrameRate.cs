/*
 * Models a broadcast frame rate as a whole rate of 24, 25 or 30 plus a drop-frame flag, and
 * derives the frames per 24 hours and the frames dropped per minute from them. The two
 * constructors that take a rate set these base fields first and then call CalcVariables. Equality
 * and hashing use only the rate and flag, and ToEnum maps back to the value the enum constructor
 * accepts.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.TimecodeLib
{
    /// <summary>
    /// Class to model broadcast frame rates
    /// </summary>
    [DataContract, ProtoContract]
    public class CFrameRate : ICloneable
    {
        [DataMember, ProtoMember(1)]
        private readonly int m_frameRate;

        [DataMember,ProtoMember(2)]
        private readonly bool m_isDropFrame;

        [DataMember, ProtoMember(3)]
        private int m_framesPerDay;

        [DataMember, ProtoMember(4)]
        private int m_dropFramesPerMin;

        /// <summary>
        /// Built through the enum constructor, which does not read this field. The int constructor
        /// copies its rate and flag when it is given an unsupported rate.
        /// </summary>
        public static readonly CFrameRate DefaultFrameRate = new CFrameRate(eFrameRateHelper.Default);

        public CFrameRate(int frameRate, bool isDropFrame)
        {
            m_frameRate = frameRate;
            m_isDropFrame = isDropFrame;

            //Currently only supported frame rates are 24fps, 25fps and 30fps NDF and DF
            if (m_frameRate != 24 && m_frameRate != 25 && m_frameRate != 30)
            {
                // Both the rate and the flag are replaced, so the caller's isDropFrame is dropped:
                // (29, true) becomes 25 non drop frame with the current default.
                m_frameRate = DefaultFrameRate.FrameRate;
                m_isDropFrame = DefaultFrameRate.IsDropFrame;
            }

            CalcVariables();
        }

        public CFrameRate(eFrameRate frameRate)
        {
            switch (frameRate)
            {
                case eFrameRate.FPS24:
                    m_frameRate = 24;
                    m_isDropFrame = false;
                    break;
                case eFrameRate.FPS25:
                    m_frameRate = 25;
                    m_isDropFrame = false;
                    break;
                case eFrameRate.FPS30:
                    m_frameRate = 30;
                    m_isDropFrame = false;
                    break;
                case eFrameRate.FPS24df:
                    m_frameRate = 24;
                    m_isDropFrame = true;
                    break;
                case eFrameRate.FPS25df:
                    m_frameRate = 25;
                    m_isDropFrame = true;
                    break;
                case eFrameRate.FPS30df:
                    m_frameRate = 30;
                    m_isDropFrame = true;
                    break;
                default:
                    // Only the six plain 24, 25 and 30 values are accepted; FrameRateUnknown, the
                    // 29.97, 23.976 and 23.98 values and any combination of flags land here.
                    throw new ArgumentOutOfRangeException("frameRate");

            }
            CalcVariables();
        }

		/// <summary>
		/// Leaves every field at zero or false and skips CalcVariables, so FrameRate is 0 unless a
		/// serializer sets the fields.
		/// </summary>
		public CFrameRate()
		{
			// Supporting Protocol.Buffers
		}

        public int FrameRate
        {
            get { return m_frameRate; }
        }

        public bool IsDropFrame
        {
            get { return m_isDropFrame; }
        }

        /// <summary>
        /// Frames per 24 hours. Takes drop frame into account
        /// </summary>
        public int FramesPerDay
        {
            get { return m_framesPerDay; }
            private set { m_framesPerDay = value; }
        }

        public int DropFramesPerMin
        {
            get { return m_dropFramesPerMin; }
            private set { m_dropFramesPerMin = value; }
        }

        public double AsDouble()
        {
            if (!m_isDropFrame)
            {
                return m_frameRate;
            }
            // Drop frame rates are the nominal rate divided by 1.001, e.g. 30 DF gives about
            // 29.97.
            return m_frameRate/1.001;
        }

        public eFrameRate ToEnum()
        {
            switch (FrameRate)
            {
                case 24:
                    return IsDropFrame ? eFrameRate.FPS24df : eFrameRate.FPS24;
                case 25:
                    return IsDropFrame ? eFrameRate.FPS25df : eFrameRate.FPS25;
                case 30:
                    return IsDropFrame ? eFrameRate.FPS30df : eFrameRate.FPS30;
                default:
                    // Reached only for a rate other than 24, 25 or 30, such as the 0 left by the
                    // parameterless constructor.
                    return eFrameRateHelper.Default;
            }
        }

        /// <summary>
        /// Set some useful variables for a frame rate
        /// </summary>
        private void CalcVariables()
        {
            FramesPerDay = FrameRate*60*60*24;
            // The day starts as whole frames, e.g. 30 × 86400 = 2,592,000. DropFramesPerMin rounds
            // rate × 0.066666, which gives 2 for 24, 25 and 30. Frames are dropped in 54 minutes
            // of each hour (every minute except each tenth), so 24*6*9 = 1296 minutes a day. 30 DF
            // therefore loses 2 × 1296 = 2592 frames, leaving 2,589,408.
            if (IsDropFrame)
            {
                //Frames per minute that aren't played
                DropFramesPerMin = (int)Math.Round(FrameRate*0.066666);
                //number to subtract from FramesPerDay based on drop frame timeing (See @30fps equation)
                //DropFramesPerDay=24*6*9*DropFramesPerMin
                FramesPerDay = FramesPerDay - DropFramesPerMin*24*6*9;
            }
        }
        
        /// <summary>
        /// Pretty prints frame rate
        /// </summary>
        /// <returns>The frame rate, followed by " DF" for drop frame</returns>
        public override string ToString()
        {
            return FrameRate + (IsDropFrame ? " DF" : "");
        }
        
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            var p = obj as CFrameRate;
            // The cast to object makes this a reference null check; p==null would call the
            // overloaded operator instead.
            if ((object)p==null)
            {
                return false;
            }
            return this==p;

        }
        
        public bool Equals(CFrameRate p)
        {
            return this==p;
        }

        public override int GetHashCode()
        {
            // Equal instances share the same rate and flag and so the same AsDouble value, which
            // keeps the hash consistent with ==.
            return AsDouble().GetHashCode();
        }
        
        public object Clone()
        {
            return MemberwiseClone();
        }
        
        public static bool operator ==(CFrameRate a, CFrameRate b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }
            if ((object)a==null || (object)b==null)
            {
                return false;
            }
            // FramesPerDay and DropFramesPerMin are derived from these two fields, so they are not
            // compared.
            return a.FrameRate==b.FrameRate && a.IsDropFrame==b.IsDropFrame;
        }
        
        public static bool operator !=(CFrameRate a, CFrameRate b)
        {
            return !(a==b);
        }

    }
}
