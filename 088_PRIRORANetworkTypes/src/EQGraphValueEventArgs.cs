using System;
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.NetworkTypes;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// The EQ information sent over the network: the biquad params are reported, together with the sample rate and
    /// whether the EQ is in circuit, so that the draw processes can compute the response.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class EQGraphValueEventArgs : ValueEventArgs
    {
        /// <summary>
        /// Information about the EQ's substantive content: its biquads, sample rate and whether it is in circuit.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        private readonly List<EQBiquadParams> m_biquads;

        /// <summary>
        /// Kept private and readonly; only the read-only properties expose these to callers.
        /// </summary>
        [DataMember]
        [ProtoMember(2)]
        private readonly double m_sampleRate;

        [DataMember]
        [ProtoMember(3)]
        private readonly bool m_inCircuit;

        /// <summary>
        /// The parameters of the EQ's biquads.
        /// </summary>
        public IReadOnlyList<EQBiquadParams> Biquads => m_biquads;

        /// <summary>
        /// The EQ's samplerate.
        /// </summary>
        public double SampleRate => m_sampleRate;

        /// <summary>
        /// Whether the EQ is currently in circuit (Processing) or not.
        /// </summary>
        public bool InCircuit => m_inCircuit;

        /// <summary>
        /// Constructor
        /// </summary>
        public EQGraphValueEventArgs(List<EQBiquadParams> biquads, double sampleRate, bool inCircuit)
        {
            // The list is stored by reference, so later changes by the caller show through
            // Biquads.
            m_biquads = biquads;
            m_sampleRate = sampleRate;
            m_inCircuit = inCircuit;
        }

        /// <summary>
        /// Default constructor = Protobuf only
        /// </summary>
        public EQGraphValueEventArgs() 
        {
            // Never null after construction, which ToString, Equals and GetHashCode rely on.
            m_biquads = new List<EQBiquadParams>();
        }

        /// <summary>
        /// To string: base description followed by the biquad list
        /// </summary>
        public override string ToString()
        {
            // List ToString prints only the type name, not the biquads.
            return base.ToString() + " " + m_biquads.ToString();
        }
        
        /// <summary>
        /// The parameters for a biquad needed to compute the EQ response.
        /// </summary>
        [DataContract]
        [ProtoContract]
        public struct EQBiquadParams : IEquatable<EQBiquadParams>
        {
            [DataMember]
            [ProtoMember(1)]
            private double m_coeffA;
            [DataMember]
            [ProtoMember(2)]
            private double m_coeffB;
            [DataMember]
            [ProtoMember(3)]
            private double m_coeffC;
            [DataMember]
            [ProtoMember(4)]
            private double m_coeffD;
            [DataMember]
            [ProtoMember(5)]
            private double m_coeffE;
            [DataMember]
            [ProtoMember(6)]
            private double m_frequency;

            /// <summary>
            /// The fields are mutable only so the serialisers can fill them; the accessors are the
            /// public read-only view.
            /// </summary>
            public double CoeffA => m_coeffA;
            public double CoeffB => m_coeffB;
            public double CoeffC => m_coeffC;
            public double CoeffD => m_coeffD;
            public double CoeffE => m_coeffE;
            public double Frequency => m_frequency;

            public EQBiquadParams(double coeffA, double coeffB, double coeffC, double coeffD, 
                double coeffE, double frequency)
            {
                m_coeffA = coeffA;
                m_coeffB = coeffB;
                m_coeffC = coeffC;
                m_coeffD = coeffD;
                m_coeffE = coeffE;
                m_frequency = frequency;
            }

            public static bool operator ==(EQBiquadParams left, EQBiquadParams right) { return left.Equals(right); }
            public static bool operator !=(EQBiquadParams left, EQBiquadParams right) { return !(left == right); }

            public bool Equals(EQBiquadParams other)
            {
                // Exact comparison with ==, so NaN coefficients make a biquad unequal to itself.
                return m_coeffA == other.m_coeffA
                    && m_coeffB == other.m_coeffB
                    && m_coeffC == other.m_coeffC
                    && m_coeffD == other.m_coeffD
                    && m_coeffE == other.m_coeffE
                    && m_frequency == other.m_frequency;
            }
            
            public override bool Equals(object obj)
            {
                if (obj == null)
                    return false;
                if (obj is EQBiquadParams objEQBiquadParams)
                {
                    return Equals(objEQBiquadParams);
                }
                return false;
            }
            
            public override int GetHashCode()
            {
                // Plain XOR, so swapping two coefficient values gives the same hash.
                return m_coeffA.GetHashCode() ^ m_coeffB.GetHashCode() ^ m_coeffC.GetHashCode() ^ m_coeffD.GetHashCode() ^
                    m_coeffE.GetHashCode() ^ m_frequency.GetHashCode();
            }
        }
        
        public bool Equals(EQGraphValueEventArgs other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(other, this))
            {
                return true;
            }
            if (other.GetType() != GetType())
            {
                return false;
            }

            // SequenceEqual means biquad order matters for equality.
            return m_biquads.SequenceEqual(other.m_biquads) 
                && m_sampleRate == other.m_sampleRate
                && m_inCircuit == other.m_inCircuit;
        }
        
        public override bool Equals(object obj)
        {
            return Equals(obj as EQGraphValueEventArgs);
        }

        public override int GetHashCode()
        {
            int hash = 0;
            foreach (var biquad in m_biquads)
            {
                // XOR ignores order, and a pair of identical biquads cancels out; equal objects
                // still hash equal because equality is stricter.
                hash ^= biquad.GetHashCode();
            }
            hash ^= m_sampleRate.GetHashCode();
            hash ^= m_inCircuit.GetHashCode();
            return hash;
        }
    }
}
