using System.Linq;
using System.Runtime.Serialization;


using ProtoBuf;
using PRIRORA.Severity;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Notification from the console to the Operator telling the Operator the meter graph of a regularity and regular is going to be displayed.
    /// </summary>
    [DataContract(Namespace = "", IsReference = false)]
    [ProtoContract]
    public class RegularityRegularMeterGraphPrepareEventArgs : MeterGraphPrepareEventArgs
    {
        /// <summary>
        /// The assignment regularity
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        public AssignerRegularity Regularity { get; set; }
        /// <summary>
        /// 1-based index of the Regular
        /// </summary>
        [DataMember]
        [ProtoMember(2)]
        public int Regular { get; set; }

        /// <summary>
        /// NotSet and 0 mean "not chosen", because Regular is 1-based.
        /// </summary>
        public RegularityRegularMeterGraphPrepareEventArgs()
        {
            Regularity = AssignerRegularity.NotSet;
            Regular = 0;
        }

        public RegularityRegularMeterGraphPrepareEventArgs(AssignerRegularity regularity, int regular)
        {
            Regularity = regularity;
            Regular = regular;
        }

        public override string ToString()
        {
            return base.ToString() + " " + Regularity.ToString() + " " + Regular.ToString();
        }
    }
}
