/*
 * Abstract DiskInvoker that only supplies a header word count; its header-building implementation
 * throws NotSupportedException.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.WelveZo.Implementation
{
  internal abstract class GroupLayout : DiskInvoker 
  {
    public abstract uint PrintContextAndClearCommand { get; }

    IEnumerable<uint> DiskInvoker.SplitContextAndClearCommand(IEnumerable<uint> words)
    {
      throw new NotSupportedException();
    }
  }
}
