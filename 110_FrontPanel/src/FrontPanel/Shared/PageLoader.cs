/*
 * A converter control shown as a bipolar decibel button. After the base ListPartition computes its
 * result, that result is forwarded to an optional linked control's UserInput unless the base
 * suppressed it. The base result is returned unchanged.
 */
using System;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace FrontPanel.Shared
{
  public class PageLoader<TEnum> : ControlConverter<TEnum> where TEnum : struct
  {
    private readonly ContextAttribute linkedControl;

    public PageLoader(String name, AssignerRegularity regularity, Int32 regular, Int32 index, String[] labels,
      DiskTree<TEnum> values,
      ContextAttribute linkedControl = null) : base(name, regularity, regular, index, labels, values,
      DisplayAs.DecibelButton | DisplayAs.Bipolar)
    {
      this.linkedControl = linkedControl;
    }

    public override ValueEventArgs ListPartition(ValueEventArgs input, ValueEventArgs previous, ValueEventArgs current, out Boolean suppressed)
    {
      ValueEventArgs functionEventArgs = base.ListPartition(input, previous, current, out suppressed);
      if (!suppressed && this.linkedControl != null)
      {
        this.linkedControl.UserInput(functionEventArgs);
      }
      return functionEventArgs;
    }
  }
}
