/*
 * Tracks which PackageTable, if any, owns a backfeed bus, and publishes the owner's regularity and
 * regular through a read-only assigner function. ConnectRegistry swaps the owner and asks the
 * previous one to release through ShowDirectory. DeployTreeNode then refreshes the ConditionHelper
 * and the published value. When the parent settings go out of use, ReplacePath asks the current
 * owner to release.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{
  internal class ContextLayout : ProcessingBlock
  {
    private static readonly SeverityTraceSource rootFont;

    private static readonly string[] currentLock;

    private readonly ConditionHelper nameCache;

    /// <summary>
    /// Current owner; null means no owner, and ChangeDevice then passes false.
    /// </summary>
    private PackageTable outputCache;

    private readonly ReadonlyRegularityRegularAssignerFunction managerDisposed;

    static ContextLayout()
    {
      rootFont = new SeverityTraceSource("BackfeedBusProcessingBlock", System.Diagnostics.SourceLevels.Warning);
      currentLock = new string[2]
      {
        "Own",
        "Backfeed Owner"
      };
    }

    public ContextLayout(AssignerRegularity queryHeader, int currentKeywords, QueueSettings firstUserData, AutoSection timerMap, LedColourType nodeLength = LedColourType.BackFeedActionColour)
      : base(queryHeader, currentKeywords, timerMap, nodeLength)
    {
      nameCache = firstUserData.HideTeltanex() as ConditionHelper;
      PriroraAssert.Assert(nameCache != null);
      // The published value starts as NotSet, matching the null owner.
      StoreAssignerFunction(managerDisposed = new ReadonlyRegularityRegularAssignerFunction("BackfeedOwner", queryHeader, currentKeywords, 0, RegularityRegularValueEventArgs.NotSet, default(LedColourType), currentLock));
      firstUserData.InUseChanged += ReplacePath;
    }

    private void ReplacePath(object queryHeader, EventArgs currentKeywords)
    {
      // The owner is read once into a local, so the checks and the release call use the same
      // owner.
      PackageTable packageTable = outputCache;
      if(packageTable == null)
      {
        return;
      }
      Path.InUseChangedEventArgs inUseChangedEventArgs = currentKeywords as Path.InUseChangedEventArgs;
      if(inUseChangedEventArgs == null)
      {
        rootFont.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ParentPathOnInUseChanged received unsupported EventArgs of type {0}", currentKeywords.GetType());
      }
      else if(!inUseChangedEventArgs.InUse)
      {
        rootFont.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "{0} {1} going out of use so requesting {2} to release its backfeed ownership.", Regularity, Regular, packageTable);
        packageTable.ShowDirectory(this);
      }
    }

    public void ChangeDevice()
    {
      // With no owner, the flag is false.
      bool flag = outputCache?.PublishClient() ?? false;
      nameCache?.AttachDatabase(flag);
    }

    public void ConnectRegistry(PackageTable queryHeader)
    {
      // Assigning the current owner again, including null twice, only logs.
      if(queryHeader == outputCache)
      {
        rootFont.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "{0} is already the owner of backfeed bus {1}.", queryHeader, this);
        return;
      }
      rootFont.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Setting {0} as owner of backfeed bus {1}.", queryHeader?.ToString() ?? "nothing", this);
      PackageTable packageTable = outputCache;
      // Cleared before the old owner is asked to release, so during ShowDirectory this block
      // already reports no owner.
      outputCache = null;
      if(packageTable != null)
      {
        rootFont.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Requesting {0} to release its backfeed ownership.", packageTable);
        packageTable.ShowDirectory(this);
      }
      // A null argument leaves the bus without an owner and publishes NotSet.
      outputCache = queryHeader;
      DeployTreeNode();
    }

    private void DeployTreeNode()
    {
      ChangeDevice();
      PackageTable packageTable = outputCache;
      RegularityRegularValueEventArgs regularityRegularValueEventArgs = packageTable != null ? new RegularityRegularValueEventArgs(packageTable.Regularity, packageTable.Regular) : RegularityRegularValueEventArgs.NotSet;
      managerDisposed.SendValue(regularityRegularValueEventArgs);
    }
  }
}
