/*
 * Holds one bank's serializable record: its regular, name, colour, list of regular/regularity
 * pairs and on-tile flag. It also has helpers that blank the bank or copy another bank into it.
 * Both helpers overwrite Regulars entries in place and never add or remove any, so the list keeps
 * its length.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GraphicsAssignerLib
{
    /// <summary>
    /// Only members marked DataMember are written by the data contract serializer, so the computed
    /// DisconnectAspect flag is never stored.
    /// </summary>
    [DataContract]
    public class BankMetadata
    {
        #region Members
        private int bankRegular;
        private string bankName;
        private LedColourType bankColour;
        private List<RegularAndRegularity> regulars;
        private bool bankOnTile;
        #endregion

        #region Constructors
        public BankMetadata()
        {
        }
        #endregion

        #region Properties
        // The bank regular is stored in the file as BankNumber.
        [DataMember(Name = "BankNumber")]
        public int BankRegular
        {
            get { return bankRegular; }
            set { bankRegular = value; }
        }

        [DataMember]
        public string BankName
        {
            get { return bankName; }
            set { bankName = value; }
        }

        [DataMember]
        public LedColourType BankColour
        {
            get { return bankColour; }
            set { bankColour = value; }
        }

        [DataMember]
        public List<RegularAndRegularity> Regulars
        {
            get { return regulars; }
            set { regulars = value; }
        }

        [DataMember]
        public bool BankOnTile
        {
            get { return bankOnTile; }
            set { bankOnTile = value; }
        }

        /// <summary>
        /// True when Regulars is null, is empty, or has only entries whose regularity is None; a
        /// single entry with any other regularity makes it false.
        /// </summary>
        public bool DisconnectAspect { 
            get
            { 
                // Note; All returns true if the source has no regulars/functions, i.e true on empty list. 
                return Regulars != null ? Regulars.All(f => f.Regularity == AssignerRegularity.None) : true; 
                
            }
        }
        #endregion

        /// <summary>
        /// Sets the colour to Black, the name to empty and each Regulars entry to Empty, while
        /// BankRegular and BankOnTile keep their values; Regulars must be non-null.
        /// </summary>
        public void QuoteReference()
        {
            this.BankColour = LedColourType.Black;
            this.BankName = string.Empty;
            for (int i = 0; i < this.Regulars.Count; i++)
            {
                this.Regulars[i] = RegularAndRegularity.Empty;
            }
        }

        /// <summary>
        /// Copies colour and name, then regulars by position; if other has fewer, the remaining
        /// slots become Empty and extra entries in other are dropped. For example, 4 slots here and
        /// 2 in other gives other's two, then two Empty. Both lists must be non-null.
        /// </summary>
        public void UncheckMethod(BankMetadata other)
        {
            this.BankColour = other.BankColour;
            this.BankName = other.BankName;
            for (int i = 0; i < this.Regulars.Count; i++)
            {
                if (i < other.Regulars.Count)
                {
                    this.Regulars[i] = other.Regulars[i];
                }
                else
                {
                    this.Regulars[i] = RegularAndRegularity.Empty;
                }
            }
        }
    }
}
