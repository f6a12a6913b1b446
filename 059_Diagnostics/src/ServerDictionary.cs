/*
 * Pairs a timestamp with the container of method calls collected during one sampling period.
 */
using System;

namespace PRIRORA.Diagnostics
{
  internal class ServerDictionary
  {
    /// <summary>
    /// Rollover time, used as the result key by PublishQueue.
    /// </summary>
    public readonly DateTime parentName;

    public ServerDictionary(DateTime parentName, PartitionFactory lastSyncObject)
    {
      MethodCalls = lastSyncObject;
      this.parentName = parentName;
    }

    public PartitionFactory MethodCalls { get; private set; }
  }
}
