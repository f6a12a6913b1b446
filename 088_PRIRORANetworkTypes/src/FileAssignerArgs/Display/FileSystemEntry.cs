/*
 * Path plus file attributes for one file system entry, both serialized; IsDirectory is not
 * serialized and is recomputed from the attributes.
 */
using ProtoBuf;
using System.Runtime.Serialization;
using static System.IO.FileAttributes;

namespace PRIRORA.NetworkTypes.FileAssignerArgs.Display
{
    [DataContract]
    [ProtoContract]
    public class FileSystemEntry
    {
        public FileSystemEntry(string path, System.IO.FileAttributes attrs)
        {
            this.Path = path;
            this.Attrs = attrs;
        }

        public FileSystemEntry()
        {

        }
        [ProtoMember(1)]
        [DataMember]
        public string Path { get; set; }

        [ProtoMember(2)]
        [DataMember]
        public System.IO.FileAttributes Attrs { get; set; }

        public bool IsDirectory
        {
            // Tests the Directory flag alone: attributes Directory | Hidden (16 | 2 = 18) give 18
            // & 16 = 16, so true; zero attributes give false.
            get => (Attrs & Directory) != 0;
        }
    }
}
