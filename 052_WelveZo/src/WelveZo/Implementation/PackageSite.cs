/*
 * Collects the parts of one incoming multipart message and reassembles them. Each part is stored
 * under its header together with its payload stream. A part whose offset is already present is
 * refused. Once a stored header's part total matches the expected count, the payloads are joined
 * in offset order and the operation decodes them into an Instruction. Every access to the part map
 * locks on the map itself.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.WelveZo.Implementation
{
  internal class PackageSite: EphemeralObject
  {
    private readonly Version version;
    private readonly AssistantResolver resolver;
    private readonly Dictionary<CommandStream, ByteStream> parts = new Dictionary<CommandStream, ByteStream>();
    private CommsContract commsContract;
    private uint opCode;

    public PackageSite(Version version, AssistantResolver resolver)
    {
      this.version = version;
      this.resolver = resolver;
    }

    public AssistantResolver FormatServerAndClearCommand
    {
      get { return resolver; }
    }

    public CommsContract CommsContract
    {
      get { return commsContract; }
      set { commsContract = value; }
    }

    public uint OpCode
    {
      get { return opCode; }
      set { opCode = value; }
    }

    public bool SplitFormAndClearCommand
    {
      get
      {
        lock (parts)
        {
          return parts.Count > 0 && parts.Keys.First().containerSet == ExpectedTotal;
        }
      }
    }

    private int ExpectedTotal
    {
      get
      {
        // Under the initial protocol version a header's total is one less than the part count, so
        // three stored parts complete a total of 2.
        var count = parts.Count;
        if (count == 0)
          throw new System.InvalidOperationException("Unable to determine multipart messaging total");

        // special case the initial protocol version
        if (version.Equals(ProtocolVersions.InitialVersion))
          return count - 1;
        return count;
      }
    }

    private ByteStream AssembledStream
    {
      get
      {
        lock (parts)
        {
          // Calling SplitFormAndClearCommand here re-enters the same lock, which Monitor permits
          // on the same thread.
          if (!SplitFormAndClearCommand)
            return null;

          // Parts can arrive in any order; sorting by offset restores byte order before
          // concatenation.
          var data = parts.OrderBy(GetOffset).Select(GetStream);
          return new ByteStream(data);
        }
      }
    }

    public bool JoinQueueAndClearCommand(CommandStream commandStream, ByteStream byteStream)
    {
      lock (parts)
      {
        // A duplicate offset returns false and keeps the payload first stored for that offset.
        if (parts.Keys.Any(x => x.previousNode == commandStream.previousNode))
          return false;
        parts[commandStream] = byteStream;
      }
      return true;
    }

    public Instruction ResolveStoreAndClearCommand(CommsContract contract, Operation operation)
    {
      var byteStream = AssembledStream;
      // The result stays null until all parts have arrived, and also when decoding yields no
      // arguments.
      if (byteStream == null)
        return null;

      var arguments = operation.DecodeByteStream(byteStream, contract);
      if (arguments == null)
        return null;

      return new Instruction(resolver.DetachMethod, arguments);
    }

    protected override void Dispose(bool disposing)
    {
      try
      {
        if (!disposing)
          return;

        lock (parts)
        {
          CommsContract = null;
          parts.Clear();
        }
      }
      finally
      {
        // The base Dispose runs even if clearing throws.
        base.Dispose(disposing);
      }
    }

    private static uint GetOffset(KeyValuePair<CommandStream, ByteStream> part)
    {
      return part.Key.previousNode;
    }

    private static ByteStream GetStream(KeyValuePair<CommandStream, ByteStream> part)
    {
      return part.Value;
    }
  }
}
