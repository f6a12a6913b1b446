using ProtoBuf;
using System;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Information about which assigner, assignment (regularity number) and type the FftOverlayController will use.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class FftOverlayControllerRegRegTypeValueEventArgs : ValueEventArgs
    {
        #region Public fields
        
        /// <summary>
        /// The regularity used for this FftOverlayController.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        public AssignerRegularity Regularity { get; private set; }

        /// <summary>
        /// The regular number used for this FftOverlayController.
        /// </summary>
        [DataMember]
        [ProtoMember(2)]
        public int Regular { get; private set; }

        /// <summary>
        /// The type of processing rack used for this FftOverlayController.
        /// </summary>
        [DataMember]
        [ProtoMember(3)]
        public FftOverlayControllerType Type { get; private set; }
		
        #endregion

        #region Constructor

        /// <inheritdoc />
        public FftOverlayControllerRegRegTypeValueEventArgs(AssignerRegularity regularity, int regular, FftOverlayControllerType type)
        {
            Regularity = regularity;
            Regular = regular;
            Type = type;
        }

        #endregion

        #region Protobuf only

        /// <summary>
        /// Protobuf only
        /// </summary>
        public FftOverlayControllerRegRegTypeValueEventArgs()
        {
            // Defaults for deserialisation: NotSet, regular 0 and None until the fields arrive.
            Regularity = AssignerRegularity.NotSet;
            Regular = 0;
            Type = FftOverlayControllerType.None;
        }

        #endregion
        
        #region Serialization

        public bool Equals(FftOverlayControllerRegRegTypeValueEventArgs other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            if (other.GetType() != GetType())
            {
                return false;
            }

            // All three fields must match; the type check keeps a subclass from equalling its
            // base.
            return Regularity == other.Regularity && Regular == other.Regular && Type == other.Type;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as FftOverlayControllerRegRegTypeValueEventArgs);
        }

        public override int GetHashCode()
        {
            // Fields are chained as ((Regularity * 397) ^ Regular) * 397 ^ Type so the same values
            // in different fields tend to hash apart.
            return (((int)Regularity * 397) ^ Regular) * 397 ^ (int)Type;
        }
        
        #endregion
    }

}
