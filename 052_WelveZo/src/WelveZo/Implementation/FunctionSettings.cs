/*
 * Writes and parses the header that prefixes each message part. The header is a word sequence:
 * packed protocol version, then a packed contract version only when that version supports contract
 * versioning, then message id, part total, offset and size. Parsing reads these words as
 * big-endian bytes from the payload and hands back the header with a ByteStream already advanced
 * past them.
 */
using System;
using System.Collections.Generic;
using SolteRen.ConMon;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Messaging;
using PRIRORA.WelveZo.Implementation.Streaming;
using Version = PRIRORA.WelveZo.Version;

namespace PRIRORA.WelveZo.Implementation
{
  internal static class FunctionSettings
  {
    public static ushort SplitReference(Version version)
    {
      // Header length in words, matching what ClearCommand yields: six with a contract version,
      // five without.
      if (ProtocolVersioning.VersionHasDeviceContractVersioning(version))
        return 6;
      return 5;
    }

    public static IEnumerable<uint> ClearCommand(this CommandStream commandStream)
    {
      yield return Editor.SplitReference(commandStream.parentName);
      if (ProtocolVersioning.VersionHasDeviceContractVersioning(commandStream.parentName))
        yield return Editor.SplitReference(commandStream.lastSyncObject);
      yield return commandStream.nextWrapper;
      yield return commandStream.containerSet;
      yield return commandStream.previousNode;
      yield return commandStream.optionsPosition;
    }

    public static CommandStream IncreaseProcess(MessagePayload payload, out ByteStream byteStream)
    {
      // An empty payload yields neither a header nor a stream.
      if (payload.Length < 1)
      {
        byteStream = null;
        return null;
      }

      byteStream = new ByteStream(payload.Data, (uint) payload.Length);

      bool comprehensible;
      var commandStream = IncreaseProcess(byteStream, out comprehensible);

      // With an incomprehensible version the rest of the layout is unknown, so the stream is
      // disposed and only the version-only header is returned.
      if (!comprehensible)
      {
        byteStream.Dispose();
        byteStream = null;
      }

      return commandStream;
    }

    private static CommandStream IncreaseProcess(IEnumerator<byte> byteEnumerator, out bool comprehensible)
    {
      try
      {
        var version = Editor.ClearCommand(byteEnumerator.SearchDevice());
        if (!ProtocolVersioning.VersionIsComprehensible(version))
        {
          comprehensible = false;
          return new CommandStream(version);
        }
        var contractVersion = ProtocolVersioning.VersionHasDeviceContractVersioning(version)
          ? Editor.ClearCommand(byteEnumerator.SearchDevice())
          : Version.None;
        var messageId = byteEnumerator.SearchDevice();
        var total = byteEnumerator.SearchDevice();
        var offset = byteEnumerator.SearchDevice();
        var messageSize = byteEnumerator.SearchDevice();

        comprehensible = true;
        return new CommandStream(version, contractVersion, new MultiPartMessagingId(messageId, total), offset,
          messageSize);
      }
      catch (ArgumentException paramEx)
      {
        // A short payload surfaces as an ArgumentException from SearchDevice and is rewrapped
        // here, keeping the original as the inner exception.
        throw new ArgumentException("Enumerator yields insufficient amount of data", nameof(byteEnumerator), paramEx);
      }
    }
  }
}
