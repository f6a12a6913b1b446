/*
 * Immutable header of one message part: protocol version, optional contract version, message id,
 * part total, byte offset and size. The version-only constructor leaves the contract version at
 * Version.None and the numbers at zero.
 */
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Messaging;

namespace PRIRORA.WelveZo.Implementation
{
  internal class CommandStream
  {
    public readonly Version parentName;
    public readonly Version lastSyncObject = Version.None;
    public readonly uint nextWrapper;
    public readonly uint containerSet;
    public readonly uint previousNode;
    public readonly uint optionsPosition;

    public CommandStream(Version version)
    {
      parentName = version;
    }

    public CommandStream(Version version, Version contractVersion, MultiPartMessagingId messageId, uint offset,
      uint size)
    {
      parentName = version;
      lastSyncObject = contractVersion;

      nextWrapper = messageId.Id;
      containerSet = messageId.Total;
      previousNode = offset;
      optionsPosition = size;
    }

    public bool RebuildOutline
    {
      // True when the protocol version can be understood; only then are the remaining fields read
      // from the wire.
      get { return ProtocolVersioning.VersionIsComprehensible(parentName); }
    }
  }
}
