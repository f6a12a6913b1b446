/*
 * Event arguments that carry a settable set of enum values; the set is null until assigned.
 */
using System;
using System.Collections.Generic;

namespace FrontPanel.Shared
{
  public class QueueResolver<TEnum> : EventArgs
    where TEnum : struct
  {
    private HashSet<TEnum> enumHashSet;

    public HashSet<TEnum> EnumHashSet
    {
      get
      {
        return this.enumHashSet;
      }
      set
      {
        this.enumHashSet = value;
      }
    }
  }
}
