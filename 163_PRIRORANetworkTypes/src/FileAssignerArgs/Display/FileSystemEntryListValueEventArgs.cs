/*
 * Event argument holding a list of file system entries for serialization.
 */
#region

using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;

#endregion

namespace PRIRORA.NetworkTypes.FileAssignerArgs.Display
{
  [DataContract]
  [ProtoContract]
  public class FileSystemEntryListValueEventArgs : ValueEventArgs
  {
    /// <summary>
    /// Stores the caller's list reference as given, so a null list stays null.
    /// </summary>
    public FileSystemEntryListValueEventArgs(List<FileSystemEntry> entries)
    {
      Entries = entries;
    }

    /// <summary>
    /// Starts with an empty list so Entries is non-null when no entries are supplied.
    /// </summary>
    public FileSystemEntryListValueEventArgs()
    {
      Entries = new List<FileSystemEntry>();
    }

    [ProtoMember(1)]
    [DataMember]
    public List<FileSystemEntry> Entries { get; private set; }
  }
}
