/*
 * Models one DAC gain word in host memory and exposes a gain parameter and an achieved-gain
 * parameter for it. gainWord caches the last word. ViewDevice reads it under syncRoot,
 * GenerateDeployment writes a new word to the device, and DetachCondition passes a word to both
 * parameters and then either caches it or rewrites the cached word.
 */
using System;
using System.Collections.Generic;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RalneRen.SettingsViewer;
using PRIRORA.NetworkTypes;
using PRIRORA.IODevice;

namespace PRIRORA.IOCard
{
  internal sealed class MethodQueue : IODevice.Memory.MenuSerializer, ClientDictionary
  {
    private const ushort WordMask = 0x3fff;
    private const int GainWordOffset = 18;
    private readonly object syncRoot = new object ();
    private readonly DeploymentLoader parent;
    private readonly ushort dacIndex;
    private readonly bool initialized;
    private ushort gainWord;
    private readonly DeviceLayout gain;
    private readonly QueueType achievedGain;

    public MethodQueue (DeploymentLoader handler, ushort index)
       : base (handler.SelectProcess, GetAddress (handler, index))
    {
      parent = handler;
      dacIndex = index;
      gain    = new ToolboxQueue (this);
      achievedGain    = new QueueType (this, TreeNodeTable.AchievedGain.ToString ());
      initialized    = true;
      ushort word;
      // ClearQueue converts gain's current formatted value into a word, which seeds gainWord
      // before ClearMethod runs.
      gain.ClearQueue (gain.FormattedValue, out word);
      gainWord = word;
      ClearMethod ();
    }

    private static uint GetAddress (DeploymentLoader handler, ushort index)
    {
      // The address is the host address plus 18 plus the index, wrapping on overflow; for example,
      // 100 with index 3 gives 121.
      return unchecked ((uint)(handler.AddressInHostMemory + GainWordOffset) + index);
    }

    public Dictionary<TreeNodeTable, DeploymentManager> UpdateTeltanex
    {
      get { return new Dictionary<TreeNodeTable, DeploymentManager> {
          { TreeNodeTable.Gain, gain },
          { TreeNodeTable.AchievedGain, achievedGain },
        }; }
    }

    /// <summary>
    /// This array holds only gain, so IconSet.LoadMenuItem can use context 0 alone for this card.
    /// </summary>
    public override DeploymentManager[] ClearCondition
    {
      get { return new DeploymentManager[] { gain }; }
    }

    public override ushort ViewDevice
    {
      get {
        bool taken = false;
        ushort id;
        try {
          System.Threading.Monitor.Enter (syncRoot, ref taken);
          id = gainWord;
        } finally {
          if (taken) {
            System.Threading.Monitor.Exit (syncRoot);
          }
        }
        return id;
      }
    }

    object ClientDictionary.LoadResource
    {
      // Exposes the lock object used by ViewDevice and DetachCondition, so callers who lock it
      // exclude those reads and updates.
      get { return syncRoot; }
    }

    public ushort EditDialog
    {
      get { return ViewDevice; }
    }

    public IRealValueSetting QuoteConnection
    {
      get { return parent.SelectProcess.QuoteConnection; }
    }

    public DeviceLayout IncreaseAction
    {
      get { return gain; }
    }

    public QueueType UnregisterResource
    {
      get { return achievedGain; }
    }

    bool ClientDictionary.GenerateDeployment (ushort value)
    {
      // initialized is set in the constructor body, so false can only occur during base
      // construction, where the call reports success without writing.
      if (!initialized) {
        return true;
      }
      if (!ExitAspect) {
        return false;
      }
      // gainWord takes the new value before the write, so it keeps that value even when
      // AttachContext fails or no helper exists.
      gainWord = value;
      var netHelper = ListPath;
      if (netHelper == null || !netHelper.AttachContext(FormatCondition, gainWord))
      {
        return false;
      }
      return true;
    }

    bool ClientDictionary.ReplaceWindow (out ushort value)
    {
      return ReplacePartition(out value);
    }

    protected override void DetachCondition (ushort handler)
    {
      // Keeps the low 14 bits, so 0xC005 becomes 0x0005. The achieved-gain parameter always
      // receives this part, outside the lock.
      ushort part = (ushort)(handler & WordMask);
      UnregisterResource.SplitBookmark(part);
      IODevice.Memory.NetworkHelper netHelper;
      bool taken = false;
      try {
        System.Threading.Monitor.Enter (syncRoot, ref taken);
        if (gainWord == handler) {
          return;
        }
        // When gain accepts the part, the full unmasked word is cached; otherwise the old cached
        // word is written back to the device. The early return above still releases the lock
        // through finally.
        if (IncreaseAction.SplitBookmark(part)) {
          gainWord = handler;
        } else if (ExitAspect && (netHelper = ListPath) != null) {
          netHelper.AttachContext(FormatCondition, gainWord);
        }
      } finally {
        if (taken) {
          System.Threading.Monitor.Exit (syncRoot);
        }
      }
    }

    protected override void Dispose (bool disposing)
    {
      try {
        if (disposing) {
          gain.Dispose();
          achievedGain.Dispose();
        }
      } finally {
        // Running base disposal in finally means it happens even if disposing a parameter throws.
        base.Dispose(disposing);
      }
    }

    public override string ToString ()
    {
      return string.Format("{0}.Dac[{1}]GainWord[@{2}][v:{3}]", parent, dacIndex, FormatCondition, gainWord);
    }
  }
}
