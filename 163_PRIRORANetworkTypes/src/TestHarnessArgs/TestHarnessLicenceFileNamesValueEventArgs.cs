/*
 * Carries a list of licence file names as a serialized value event argument.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.TestHarnessArgs
{
    [ProtoContract]
    [DataContract]
    public class TestHarnessLicenceFileNamesValueEventArgs : ValueEventArgs
    {
        /// <summary>
        /// Stores the caller's list itself rather than a copy, so later changes to that list show
        /// in this object.
        /// </summary>
        public TestHarnessLicenceFileNamesValueEventArgs(List<string> fileNames)
        {
            LicenceFileNames = fileNames;
        }

        public TestHarnessLicenceFileNamesValueEventArgs() { }

        [DataMember]
        [ProtoMember(1)]
        public List<string> LicenceFileNames { get; private set; }
    }
}
