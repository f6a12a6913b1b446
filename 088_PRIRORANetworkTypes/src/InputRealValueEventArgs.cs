/*
 * Pairs a real value with a linking mode, and folds that mode into the text, equality and hash of
 * the base real-value event.
 */
using System;
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;


namespace PRIRORA.NetworkTypes
{
    [DataContract, ProtoContract, Serializable]
    public class InputRealValueEventArgs : RealValueEventArgs
    {
        /// <summary>
        /// The parameterless constructor leaves this at the enum's default, zero value.
        /// </summary>
        [DataMember, ProtoMember(1)]
        private readonly RealValueLinkingMode m_linkingMode;

        public RealValueLinkingMode LinkingMode
        {
            get { return m_linkingMode; }
        }

        public InputRealValueEventArgs(double realValue, RealValueLinkingMode linkingMode) : base(realValue)
        {
            m_linkingMode = linkingMode;
        }

        public InputRealValueEventArgs()
        {
        }

        public override string ToString()
        {
            // ToDescription supplies the mode's text, so the output is the base text followed by
            // (Linking: <description>).
            return base.ToString() + " (Linking: " + LinkingMode.ToDescription() + ")";
        }

        public bool Equals(InputRealValueEventArgs other)
        {
            if (other == null)
                return false;

            if (other.GetType() != GetType())
                return false;

            return
                base.Equals(other) &&
                LinkingMode.Equals(other.LinkingMode);
        }

        public override bool Equals(object obj)
        {
            if (obj == this)
                return true;

            return Equals(obj as InputRealValueEventArgs);
        }

        public override int GetHashCode()
        {
            // The enum is cast to its integer value and XORed with the base hash, so equal
            // instances, which match on both, hash alike.
            return (int)LinkingMode ^ base.GetHashCode();
        }
    }
}
