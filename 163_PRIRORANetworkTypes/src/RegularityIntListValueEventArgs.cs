/*
 * Extends the int-list value event with the AssignerRegularity the list stands for. That value is
 * serialized and also shown in the log text and the display text.
 */
using System.Diagnostics.CodeAnalysis;
using ProtoBuf;
using System.Runtime.Serialization;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class RegularityIntListValueEventArgs : IntListValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        private AssignerRegularity m_representedRegularityValue;

        public RegularityIntListValueEventArgs()
        {
        }


        /// <summary>
        /// So that the upstream firmware can prioritize the update,
        /// knowing the Regularity 
        /// </summary>
        public AssignerRegularity RepresentedRegularityValue
        {
            get { return m_representedRegularityValue; }
            set
            {
                m_representedRegularityValue = value;
            }
        }

        /// <summary>
        /// Adds the regularity after the base text, so it shows in logs alongside the list.
        /// </summary>
        public override string ToString()
        {
            return base.ToString() + " " + m_representedRegularityValue.ToString();
        }

        /// <summary>
        /// Puts the regularity in front of the base display text, joined by a colon and a space.
        /// </summary>
        public override string ToDisplayString()
        {
            return RepresentedRegularityValue.ToString() + ": " + base.ToDisplayString();
        }
    }
}
