/*
 * Carries a list of licence key strings as a serialized value event argument.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.TestHarnessArgs
{
    [ProtoContract]
    [DataContract]
    public class TestHarnessLicenceKeysValueEventArgs : ValueEventArgs
    {
        /// <summary>
        /// Keeps the given list reference as LicenceKeys without copying it, and stores null as it
        /// is.
        /// </summary>
        public TestHarnessLicenceKeysValueEventArgs(List<string> keys)
        {
            LicenceKeys = keys;
        }

        public TestHarnessLicenceKeysValueEventArgs() { }

        [DataMember]
        [ProtoMember(1)]
        public List<string> LicenceKeys { get; private set; }
    }
}
