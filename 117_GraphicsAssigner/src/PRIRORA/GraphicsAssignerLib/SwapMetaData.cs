/*
 * Records, as a serializable data contract, whether a swap is in effect and the layer id and bank
 * regular on both its swapped and original sides. DisconnectAspect clears the record and
 * QuoteReference copies another one field by field. Either way the state is reset or duplicated
 * without replacing the instance.
 */
using System.Runtime.Serialization;

namespace PRIRORA.GraphicsAssignerLib
{
    [DataContract]
    public class SwapMetaData
    {
        private bool isSwapped;
        private string swappedLayerId;
        private int swappedBankRegular;
        private string originalLayerId;
        private int originalBankRegular;

        public SwapMetaData()
        {
        }

        [DataMember]
        public bool IsSwapped
        {
            get { return isSwapped; }
            set { isSwapped = value; }
        }

        [DataMember]
        public string SwappedLayerId
        {
            get { return swappedLayerId; }
            set { swappedLayerId = value; }
        }

        // The bank regular is stored in the file as SwappedBankIndex.
        [DataMember(Name = "SwappedBankIndex")]
        public int SwappedBankRegular
        {
            get { return swappedBankRegular; }
            set { swappedBankRegular = value; }
        }

        [DataMember]
        public string OriginalLayerId
        {
            get { return originalLayerId; }
            set { originalLayerId = value; }
        }

        // The bank regular is stored in the file as OriginalBankIndex.
        [DataMember(Name = "OriginalBankIndex")]
        public int OriginalBankRegular
        {
            get { return originalBankRegular; }
            set { originalBankRegular = value; }
        }

        /// <summary>
        /// Returns every field to the value a new instance holds: not swapped, null layer ids and
        /// zero bank regulars.
        /// </summary>
        public void DisconnectAspect()
        {
            this.IsSwapped = false;
            this.SwappedLayerId = null;
            this.SwappedBankRegular = 0;
            this.OriginalLayerId = null;
            this.OriginalBankRegular = 0;
        }

        /// <summary>
        /// Copies all five fields from other, which must be non-null; the layer id strings are
        /// assigned by reference, and IsSwapped is written last.
        /// </summary>
        public void QuoteReference(SwapMetaData other)
        {
            this.OriginalBankRegular = other.OriginalBankRegular;
            this.OriginalLayerId = other.OriginalLayerId;
            this.SwappedBankRegular = other.SwappedBankRegular;
            this.SwappedLayerId = other.SwappedLayerId;
            this.IsSwapped = other.IsSwapped;
        }
    }
}
