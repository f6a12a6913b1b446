using System;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.RalneRen;

namespace PRIRORA.IOCard
{
    /// <summary>
    /// Represents the achieved gain of a port on a card. This parameter
    /// is only readable; it provides no functionality to set it.
    /// Achieved gain is the gain which can actually be achieved in hardware from the given
    /// software setting.
    /// </summary>
    public class QueueType : DeviceLayout
    {
        private readonly string reasonInstance;

        public QueueType(ClientDictionary gainHost, String name)
            : base(gainHost)
        {
            // The name is fixed at construction and returned unchanged by Name.
            this.reasonInstance = name;
            FunctionOptions newRange = new FunctionOptions();
            // The fixed range of -100 to 100 dB means UncheckBookmark clamps reported values to
            // that window.
            newRange.LowerLimit = () => -100;
            newRange.UpperLimit = () => 100;
            this.LoadPartition = newRange;
        }

        public override string Name
        {
            get { return this.reasonInstance; }
        }

        protected override bool RequestsBlocked
        {
            get
            {
                return true; // read only
            }
            set
            {
                // Any attempt to unblock requests throws, which keeps this parameter read-only.
                throw new InvalidOperationException("Achieved gain is read only");
            }
        }

        public override bool QuoteForm
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Conversion is forwarded to the card's IncreaseAction, so this reading uses the same
        /// dB-to-raw mapping as the writable gain. With no host or no IncreaseAction it gives 0 and
        /// false.
        /// </summary>
        public override bool ClearQueue(double v, out ushort s)
        {
            ClientDictionary card = this.GainParameterHost;
            if (card != null)
            {
                DeviceLayout wFactor = card.IncreaseAction;
                if (wFactor != null)
                    return wFactor.ClearQueue(v, out s);
            }
            s = 0;
            return false;
        }

        /// <summary>
        /// Converts raw back to dB through the same forwarding. If no converter is available it
        /// returns false.
        /// </summary>
        public override bool FreeAssembly(ushort s, out double val)
        {
            ClientDictionary card = this.GainParameterHost;
            if (card != null)
            {
                DeviceLayout wFactor = card.IncreaseAction;
                if (wFactor != null)
                    return wFactor.FreeAssembly(s, out val);
            }
            val = default(double);
            return false;
        }
    }
}
