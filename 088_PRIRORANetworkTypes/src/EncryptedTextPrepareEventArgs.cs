using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <inheritdoc cref="PrepareEventArgs" />
    /// <summary>
    /// The value of a data message which contains encrypted text
    /// <para>
    /// This is marked explicitly as a DataContract as protobuf-net's AsReferenceDefault property is true.
    /// </para>
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class EncryptedTextPrepareEventArgs : PrepareEventArgs
    {
        /// <summary>
        /// The password, this property is not populated by default for security reasons.
        /// The password should be assigned by an instance of <see cref="EncryptedTextOverviewTextBox"/> just before encrypting on save.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        public string Password { get; set; }

        /// <summary>
        /// Kept null until just before encrypting, so the password is not carried around by
        /// default.
        /// </summary>
        public EncryptedTextPrepareEventArgs()
        {
            Password = null;
        }

        /// <summary>
        /// The password is masked, so it never reaches logs through ToString.
        /// </summary>
        public override string ToString()
        {
            return base.ToString() + @" Password=<hidden>";
        }
    }
}
