/*
 * Event data naming a resource by index within an environment of a given redundancy rank. Both
 * values are fixed at construction, and ToString puts them into one readable line.
 */
using PRIRORA.NetworkTypes.Redundancy;
using System;

namespace PRIRORA.IODevice
{
  public class RedundantEnvironmentResourceEventArgs : EventArgs
  {
    private readonly RedundancyRank environmentRedundancyRank;
    private readonly Int32 index;
    public RedundantEnvironmentResourceEventArgs(RedundancyRank environmentRedundancyRank, Int32 index)
    {
      this.environmentRedundancyRank = environmentRedundancyRank;
      this.index = index;
    }
    public RedundancyRank EnvironmentRedundancyRank => this.environmentRedundancyRank;
    public Int32 Index => this.index;
    /// <summary>
    /// Index 2 with rank R gives "Index 2 in R IODevice environment", with the rank shown by its
    /// own ToString.
    /// </summary>
    public override String ToString() => String.Format("Index {0} in {1} IODevice environment", (Object)this.Index, (Object)this.EnvironmentRedundancyRank);
  }
}
