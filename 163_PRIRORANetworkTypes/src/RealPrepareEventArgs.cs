/*
 * Defines the prepare arguments for a continuous real-valued control and four specialised forms of
 * it. The base class holds travel range, inversion, mapping scale, acceleration thresholds, scaled
 * range, rotation and skew settings, and its constructor gives each one a starting value. One
 * subclass only adds the scroll-input marker. Another adds a set of allowed values. The mapped-law
 * form adds paired control reference points and function values, and MappingConfigured reports
 * whether they form a usable table. All of them go through both DataContract and protobuf-net
 * serialization.
 */
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// The ProtoInclude tags 100 to 103 share the field-number space of this contract with
    /// ProtoMember 1 to 13, so any new member or subtype needs an unused number, and existing tags
    /// must stay fixed so older serialized data still decodes.
    /// </summary>
    [DataContract]
    [ProtoInclude(100, typeof(RestrictedRealPrepareEventArgs))]
    [ProtoInclude(102, typeof(SendScrollReceiveRealPrepareEventArgs))]
    [ProtoInclude(101, typeof(DelayedValueRealPrepareEventArgs))]
    [ProtoInclude(103, typeof(MappedLawRealPrepareEventArgs))]
    [ProtoContract]
    public class RealPrepareEventArgs : PrepareEventArgs
    {
        public const double DefaultSkew = 1d;

        /// <summary>
        /// NaN marks the two acceleration thresholds and NullValue as unset, while TravelMultiplier
        /// and Skew start at 1. TopDownVerticalTravel is not assigned and stays false.
        /// </summary>
        public RealPrepareEventArgs()
        {
            TravelMin = 0;
            TravelMax = 0;
            TravelMultiplier = DefaultSkew;
            MappingScale = ScaleType.Linear;
            AccelerateBelow = double.NaN;
            AccelerateAbove = double.NaN;
            TravelInverted = false;
            ScaledMin = 0;
            ScaledMax = 0;
            InfiniteRotation = false;
            Skew = DefaultSkew;
            NullValue = double.NaN;
        }

        [DataMember]
        [ProtoMember(1)]
        public double TravelMin { get; set; }

        [DataMember]
        [ProtoMember(2)]
        public double TravelMax { get; set; }
        
        [DataMember]
        [ProtoMember(3)]
        public bool TravelInverted { get; set; }
        
        [DataMember]
        [ProtoMember(4)]
        public ScaleType MappingScale { get; set; }
        
        /// <summary>
        /// IsRequired makes protobuf-net write this value even when it is 0. Without it, an
        /// explicit 0 would be left out, and the receiving constructor would turn it back into NaN.
        /// </summary>
        [DataMember]
        [ProtoMember(5, IsRequired = true)]
        public double AccelerateBelow { get; set; }
        
        [DataMember]
        [ProtoMember(6, IsRequired = true)]
        public double AccelerateAbove { get; set; }

        /// <summary>
        /// IsRequired is needed for the same reason: an omitted 0 would be read back as the
        /// constructor default of 1.
        /// </summary>
        [DataMember]
        [ProtoMember(7, IsRequired = true)]
        public double TravelMultiplier { get; set; }


        [DataMember]
        [ProtoMember(8)]
        public double ScaledMin { get; set; }
        
        [DataMember]
        [ProtoMember(9)]
        public double ScaledMax { get; set; }

        [DataMember]
        [ProtoMember(10)]
        public bool InfiniteRotation { get; set; }

        [DataMember]
        [ProtoMember(11)]
        public bool TopDownVerticalTravel { get; set; }

        [DataMember]
        [ProtoMember(12, IsRequired = true)]
        public double Skew { get; set; }

        [DataMember]
        [ProtoMember(13, IsRequired = true)]
        public double NullValue { get; set; }

        /// <summary>
        /// Includes only the travel range, so two instances with different scaling or acceleration
        /// can print alike.
        /// </summary>
        public override string ToString()
        {
            return base.ToString() + " Min=" + TravelMin.ToString() + " Max=" + TravelMax.ToString();
        }
    }

    [DataContract]
    [ProtoContract]
    public class SendScrollReceiveRealPrepareEventArgs : RealPrepareEventArgs, IRequiresScrollInput
    { }

    [ProtoContract]
    [DataContract]
    public class RestrictedRealPrepareEventArgs : RealPrepareEventArgs
    {
        public RestrictedRealPrepareEventArgs()
        {
            ValidValues = new HashSet<double>();
        }

        /// <summary>
        /// The subclass numbers its own members from 1, separate from the base class members.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        public HashSet<double> ValidValues { get; set; }
    }

    [DataContract]
    [ProtoContract]
    public class MappedLawRealPrepareEventArgs : RealPrepareEventArgs
    { 
        [ProtoMember(1)]
        [DataMember]
        public IReadOnlyList<double> MappedControlRefPoints { get; set; }

        [ProtoMember(2)]
        [DataMember]
        public IReadOnlyList<double> MappedFunctionValues { get; set; }

        [DataMember]
        [ProtoMember(3)]
        public bool FirstSectionConstantValue { get; set; }

        [DataMember]
        [ProtoMember(4)]
        public bool LastSectionConstantValue { get; set; }

        /// <summary>
        /// Both lists must be non-null, hold the same number of entries, and have at least two. For
        /// example, 3 reference points with 3 function values gives true, 3 with 2 gives false, and
        /// 1 with 1 gives false.
        /// </summary>
        public bool MappingConfigured
        {
            get
            {
                if (MappedControlRefPoints!=null && MappedFunctionValues!=null)
                {
                    if (MappedControlRefPoints.Count==MappedFunctionValues.Count && MappedControlRefPoints.Count>=2)
                    {
                        return true;
                    }

                    return false;
                }

                return false;
            }
        }
    }
}
