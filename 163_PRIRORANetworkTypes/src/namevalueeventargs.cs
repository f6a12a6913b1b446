/*
 * Carries a long name together with an edit status, with constructors that build one outright or
 * clone another while overriding either part. Equality and hashing ignore the name whenever the
 * status is ValueIsDefault, and ToDisplayString exposes just the name.
 */
namespace PRIRORA.NetworkTypes
{
    using ProtoBuf;
    using System;
    using System.Runtime.Serialization;
    using System.Text;

    [DataContract]
    [ProtoContract]
    public class NameValueEventArgs : ValueEventArgs
    {
        [ProtoMember(1)]
        [DataMember]
        private readonly NameEditStatus m_longNameEditStatus;

        [ProtoMember(3)]
        [DataMember]
        private readonly string m_longName = "";

        // Needed to serialize
        public NameValueEventArgs() : base()
        {
        }

        public NameValueEventArgs(
            NameValueEventArgs nameToClone,
            NameEditStatus? longNameEditStatus = null,
            string longName = null)
            : base()
        {
            // Each optional argument left null falls back to the clone's value, so passing only a
            // status keeps the source's name.
            this.m_longNameEditStatus = longNameEditStatus != null
                                            ? (NameEditStatus)longNameEditStatus
                                            : nameToClone.m_longNameEditStatus;

            this.m_longName = longName ?? nameToClone.m_longName;
        }

        public NameValueEventArgs(NameEditStatus longNameEditStatus, string longName)
        {
            this.m_longNameEditStatus = longNameEditStatus;
            this.m_longName = longName;
        }

        public NameEditStatus LongNameEditStatus
        {
            get { return this.m_longNameEditStatus; }
        }

        public string LongName
        {
            get { return this.m_longName; }
        }

        public bool Equals(NameValueEventArgs other)
        {
            if (other == null)
            {
                return false;
            }

            // Requires the exact same runtime type, so a derived instance never equals a base one
            // even with identical fields.
            if (other.GetType() != this.GetType())
            {
                return false;
            }

            // With ValueIsDefault on both sides, names are not compared, so "A" and "B" count as
            // equal. Otherwise the names must match ordinally, case included.
            return
                this.m_longNameEditStatus == other.m_longNameEditStatus
                && (this.m_longNameEditStatus == NameEditStatus.ValueIsDefault
                    || string.Equals(this.m_longName, other.m_longName, StringComparison.Ordinal));
        }

        public override bool Equals(object obj)
        {
            if (obj == this)
            {
                return true;
            }

            return this.Equals(obj as NameValueEventArgs);
        }

        public override int GetHashCode()
        {
            int hashCode
                = this.m_longNameEditStatus.GetHashCode();

            // Mirrors Equals by leaving the name out for ValueIsDefault, so instances that Equals
            // treats as the same also hash alike.
            if (this.m_longNameEditStatus != NameEditStatus.ValueIsDefault)
            {
                hashCode ^= this.m_longName == null ? 0 : this.m_longName.GetHashCode();
            }

            return hashCode;
        }

        public override string ToString()
        {
            var bui = new StringBuilder(base.ToString());
            bui.Append(" \n");
            // Adds a newline, then Long: Status=<status>: "<name>" and another newline.
            bui.Append("Long").
                Append(": Status=").Append(this.m_longNameEditStatus).
                Append(": \"").Append(this.m_longName).Append("\" \n");
            
            return bui.ToString();
        }

        public override string ToDisplayString()
        {
            // Can return null if the two-argument constructor was given a null name.
            return this.m_longName;
        }
    }
}
