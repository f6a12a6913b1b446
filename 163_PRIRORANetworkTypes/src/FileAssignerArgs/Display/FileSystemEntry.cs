/*
 * Serializable description of one file system entry, holding its path and file attribute flags,
 * with a helper that tests the directory flag.
 */
#region

using System.IO;
using System.Runtime.Serialization;
using ProtoBuf;

#endregion

namespace PRIRORA.NetworkTypes.FileAssignerArgs.Display
{
  [DataContract]
  [ProtoContract]
  public class FileSystemEntry
  {
    public FileSystemEntry(string path, FileAttributes attrs)
    {
      Path = path;
      Attrs = attrs;
    }

    public FileSystemEntry()
    {
    }

    [DataMember]
    [ProtoMember(1)]
    public string Path { get; set; }

    [DataMember]
    [ProtoMember(2)]
    public FileAttributes Attrs { get; set; }

    public bool IsDirectory
    {
      // Masks only the Directory bit, so an entry flagged Directory | Hidden still reports true.
      get { return (Attrs & FileAttributes.Directory) != 0; }
    }
  }
}
