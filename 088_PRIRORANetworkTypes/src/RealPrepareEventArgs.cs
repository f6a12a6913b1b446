/*
 * Holds the settings a real-valued control is prepared with: travel range and direction, scaling,
 * acceleration thresholds, skew, a null marker and how much of a display to use. The constructor
 * fills in defaults, and UpdateRealPrepareArgs copies most of them from another instance. The
 * subclasses in this file add a fixed scroll-input request and a set of permitted values.
 */
using System;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Extension to PrepareEventArgs which includes holds a minimum and maximum travel value
    /// </summary>
    [DataContract, ProtoContract, Serializable]
    [ProtoInclude(100, typeof(RestrictedRealPrepareEventArgs))]
    [ProtoInclude(101, typeof(DelayedValueRealPrepareEventArgs))]
    [ProtoInclude(102, typeof(SendScrollReceiveRealPrepareEventArgs))]
    [ProtoInclude(103, typeof(MappedLawRealPrepareEventArgs))]
    [ProtoInclude(104, typeof(AcceptsTextRealPrepareEventArgs))]
    [ProtoInclude(105, typeof(DualRealPrepareEventArgs))]
    public class RealPrepareEventArgs : PrepareEventArgs, IMightRequestScrollInput
    {
        public const double DefaultSkew = 1.0;
        /// <summary>
        /// Construct an over-ride PrepareEventArgs
        /// </summary>
        public RealPrepareEventArgs()
        {
            // Defaults
            TravelMin = 0.0;
            TravelMax = 0.0;
            TravelMultiplier = 1.0;
            MappingScale = ScaleType.Linear;
            // NaN marks these as unset; NaN never compares equal, not even to itself, so code
            // testing these fields must use double.IsNaN.
            AccelerateBelow = double.NaN;
            AccelerateAbove = double.NaN;
            TravelInverted = false;
            ScaledMin = 0.0;
            ScaledMax = 0.0;
            InfiniteRotation = false;
            Skew = DefaultSkew;
            NullValue = double.NaN;
            RequestsScrollInput = false;
            PercentageOfDisplayToUse = 100;
        }

        //-----------------------------------------------------------------------------------------

        [DataMember, ProtoMember(1)]
        public double TravelMin { get; set; }

        [DataMember, ProtoMember(2)]
        public double TravelMax { get; set; }

        [DataMember, ProtoMember(3)]
        public bool TravelInverted { get; set; }

        [DataMember, ProtoMember(4)]
        public ScaleType MappingScale { get; set; }

        /// <summary>
        /// IsRequired makes protobuf-net write this field even when it holds 0, so a sent 0 is not
        /// skipped and left at the receiver's constructor default, which here is NaN.
        /// </summary>
        [DataMember, ProtoMember(5, IsRequired = true)]
        public double AccelerateBelow { get; set; }

        [DataMember, ProtoMember(6, IsRequired = true)]
        public double AccelerateAbove { get; set; }

        /// <summary>
        /// For the same reason, a 0 multiplier is written out rather than dropped and read back as
        /// the constructor's 1.0.
        /// </summary>
        [DataMember, ProtoMember(7, IsRequired = true)]
        public double TravelMultiplier { get; set; }

        [DataMember, ProtoMember(8)]
        public double ScaledMin { get; set; }

        [DataMember, ProtoMember(9)]
        public double ScaledMax { get; set; }

        [DataMember, ProtoMember(10)]
        public bool InfiniteRotation { get; set; }

        /// <summary>
        /// Not set by the constructor, so it starts false, and UpdateRealPrepareArgs does not copy
        /// it.
        /// </summary>
        [DataMember, ProtoMember(11)]
        public bool TopDownVerticalTravel { get; set; }

        [DataMember, ProtoMember(12, IsRequired = true)]
        public double Skew { get; set; }

        [DataMember, ProtoMember(13, IsRequired = true)]
        public double NullValue { get; set; }

        [DataMember, ProtoMember(14)]
        public bool RequestsScrollInput { get; set; }

        [DataMember, ProtoMember(15, IsRequired = true)]
        public double PercentageOfDisplayToUse { get; set; }


        //-----------------------------------------------------------------------------------------

        public void UpdateRealPrepareArgs(RealPrepareEventArgs realPrepareArgs)
        {
            // Copies field by field from the argument, which must not be null;
            // TopDownVerticalTravel, RequestsScrollInput and anything held by the base class keep
            // their current values.
            TravelMin = realPrepareArgs.TravelMin;
            TravelMax = realPrepareArgs.TravelMax;
            TravelMultiplier = realPrepareArgs.TravelMultiplier;
            MappingScale = realPrepareArgs.MappingScale;
            AccelerateBelow = realPrepareArgs.AccelerateBelow;
            AccelerateAbove = realPrepareArgs.AccelerateAbove;
            TravelInverted = realPrepareArgs.TravelInverted;
            ScaledMin = realPrepareArgs.ScaledMin;
            ScaledMax = realPrepareArgs.ScaledMax;
            InfiniteRotation = realPrepareArgs.InfiniteRotation;
            Skew = realPrepareArgs.Skew;
            NullValue = realPrepareArgs.NullValue;
            PercentageOfDisplayToUse = realPrepareArgs.PercentageOfDisplayToUse;
        }

        //-----------------------------------------------------------------------------------------

        public override string ToString()
        {
            return base.ToString() + " Min=" + TravelMin + " Max=" + TravelMax;
        }
    }

    [DataContract, ProtoContract, Serializable]
    public class SendScrollReceiveRealPrepareEventArgs : RealPrepareEventArgs, IMightRequestScrollInput
    {
        public SendScrollReceiveRealPrepareEventArgs()
        {
        }
        /// <summary>
        /// Because the class names the interface again, this explicit implementation replaces the
        /// inherited mapping: through IMightRequestScrollInput it reads true, while the class's own
        /// RequestsScrollInput property still returns whatever is stored.
        /// </summary>
        bool IMightRequestScrollInput.RequestsScrollInput
        {
            get { return true; }
        }
    }

    [DataContract, ProtoContract, Serializable]
    public class RestrictedRealPrepareEventArgs : RealPrepareEventArgs
    {
        public RestrictedRealPrepareEventArgs()
        {
            // Starts empty. Membership uses exact double equality, so 0.1 + 0.2 is not found in a
            // set holding 0.3.
            ValidValues = new System.Collections.Generic.HashSet<double>();
        }

        [DataMember, ProtoMember(1)]
        public System.Collections.Generic.HashSet<double> ValidValues { get; set; }
    }
}
