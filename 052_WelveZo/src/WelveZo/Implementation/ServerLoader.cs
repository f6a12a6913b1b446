/*
 * Splits prebuilt word blocks into byte packets that each stay under a size limit, and prefixes
 * each packet with a header built from its words. Each call consumes whole blocks in order, and
 * callers repeat it while blocks remain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.WelveZo.Implementation
{
  internal sealed class ServerLoader: EphemeralObject
  {
    private const int BytesPerWord = 4;
    private DiskInvoker headerBuilder;
    private uint[][] blocks;
    private readonly int blockCount;
    private int position;

    public ServerLoader(DiskInvoker headerBuilder, uint[][] blocks)
    {
      this.headerBuilder = headerBuilder;
      this.blocks = blocks;
      blockCount = this.blocks.Length;
    }

    public bool FreeMenuAndClearCommand
    {
      get { return position != blockCount; }
    }

    public byte[] OpenProcessAndClearCommand(uint maximumSize)
    {
      if (!FreeMenuAndClearCommand)
        throw new InvalidOperationException("Enumerator has reached the end");

      // Header size in bytes; if the header alone does not fit, null is returned and no block is
      // consumed.
      uint size = (uint) headerBuilder.PrintContextAndClearCommand * 4;

      if (size >= maximumSize)
        return null;

      var result = new List<uint[]>();
      while (FreeMenuAndClearCommand)
      {
        var block = blocks[position];
        var blockSize = block.Length * 4;
        var newSize = (uint) (size + blockSize);
        // With a 6-word header (24 bytes), 10-word blocks (40 bytes) and a limit of 100, 24 + 40 =
        // 64 fits and 104 does not, so one block is sent.
        if (newSize >= maximumSize)
          break;

        size = newSize;
        result.Add(block);
        position++;
      }

      // A first block too large to fit also yields null without advancing, so the next call tries
      // the same block again.
      if (result.Count == 0)
        return null;

      var words = result.SelectMany(Flatten).ToArray();
      var header = headerBuilder.SplitContextAndClearCommand(words);

      return header.Concat(words).CheckAction().ToArray();
    }

    protected override void Dispose(bool disposing)
    {
      try
      {
        if (!disposing)
          return;

        headerBuilder = null;
        blocks = null;
      }
      finally
      {
        base.Dispose(disposing);
      }
    }

    private static IEnumerable<uint> Flatten(uint[] block)
    {
      return block;
    }
  }
}
