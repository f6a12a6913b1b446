/*
 * Holds one record of a modification that affected a set of clients: its kind, when it happened
 * and the names of those clients. The three properties are the only DataContract members, and the
 * type carries no protobuf attributes. ToString joins them into one line, for example the kind,
 * then ":Time:" and the time of day, then the names separated by commas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace PRIRORA.ProjectLib
{
    [DataContract]
    public class ClientModificationLogData : WorkElementData
    {
        private Modification _ModificationType;
        private System.DateTime _DataModificationTime;
        /// <summary>
        /// Stays null until a caller assigns it, because nothing here creates the list.
        /// </summary>
        private List<string> _ModifiedClientNames;

        public ClientModificationLogData()
        {
        }

        [DataMemberAttribute]
        public Modification ModificationType
        {
            get
            {
                return this._ModificationType;
            }
            set
            {
                this._ModificationType = value;
            }
        }

        [DataMemberAttribute]
        public System.DateTime DataModificationTime
        {
            get
            {
                return this._DataModificationTime;
            }
            set
            {
                this._DataModificationTime = value;
            }
        }

        [DataMemberAttribute]
        public List<string> ModifiedClientNames
        {
            get
            {
                return this._ModifiedClientNames;
            }
            set
            {
                this._ModifiedClientNames = value;
            }
        }

        public override string ToString()
        {
            // A null ModifiedClientNames is shown as an empty list.
            // Only the time of day is shown, not the date.
            return ModificationType.ToString() + ":Time:" + DataModificationTime.ToLongTimeString() + ":" + string.Join(",", ModifiedClientNames ?? new List<string>());
        }
    } // end of class ClientModificationLogData
}
