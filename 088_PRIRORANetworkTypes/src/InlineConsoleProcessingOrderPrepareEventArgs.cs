/*
 * Client-side prepare message carrying three sets of processing-order elements the client can
 * accept: large fader, small fader and dynamics sidechain. No constructor assigns the sets, so
 * each may be null, and both Clone and ToString handle a null set. Clone starts from base.Clone
 * and then gives the copy its own new set objects, so adding to or removing from the copy's sets
 * leaves this object's sets unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using ProtoBuf;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    ///  A PrepareEventArg version of InlineConsoleProcessingOrderValueEventArgs for clients.
    ///  It tells the DSP which similar-elements this client can accept.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class InlineConsoleProcessingOrderPrepareEventArgs : PrepareEventArgs
    {
        #region Public Properties

        [DataMember]
        [ProtoMember(1)]
        public HashSet<ProcessingOrderElement> ValidLargeFaderElements { get; set; }

        [DataMember]
        [ProtoMember(2)]
        public HashSet<ProcessingOrderElement> ValidSmallFaderElements { get; set; }

        [DataMember]
        [ProtoMember(3)]
        public HashSet<ProcessingOrderElement> ValidDynSidechainElements { get; set; }             
        
        #endregion

        #region Public Methods

        /// <summary>
        /// Constructor.
        /// </summary>
        public InlineConsoleProcessingOrderPrepareEventArgs() { }

        /// <inheritdoc />
        public override object Clone()
        {
            var result = (InlineConsoleProcessingOrderPrepareEventArgs) base.Clone();

            // A null set is skipped because the HashSet copy constructor throws
            // ArgumentNullException on a null source. Each copy uses the default equality comparer
            // for ProcessingOrderElement.
            if (ValidLargeFaderElements != null)
                result.ValidLargeFaderElements = new HashSet<ProcessingOrderElement>(ValidLargeFaderElements);

            if (ValidSmallFaderElements != null)
                result.ValidSmallFaderElements = new HashSet<ProcessingOrderElement>(ValidSmallFaderElements);

            if (ValidDynSidechainElements != null)
                result.ValidDynSidechainElements = new HashSet<ProcessingOrderElement>(ValidDynSidechainElements);

            return result;
        }

        public override string ToString()
        {
            var result = new StringBuilder().Append(base.ToString());
            // Prints "null" for a missing set so all three labels still appear, e.g. " LF:...;
            // SF:null; DSC:...".
            result.Append(" LF:").Append(ValidLargeFaderElements?.AsString() ?? "null");
            result.Append("; SF:").Append(ValidSmallFaderElements?.AsString() ?? "null");
            result.Append("; DSC:").Append(ValidDynSidechainElements?.AsString() ?? "null");
            return result.ToString();
        }
        
        #endregion
    }
}
