/*
 * Hands each attached recorder a contiguous block of the shared bypass instances from
 * NodeEditorConditionInfo.AddMenu, sized by the client's sample rate, and records which recorder
 * owns each bypass. Recorder number N gets the block starting at (N-1) times the block size, and
 * number 0 gets none. A sample-rate change reassigns every recorder, while attach, detach and
 * number-change events reassign or clear a single recorder. Assign and Unassign hold syncRoot
 * while they update both the recorder's CheckSelection and the owner map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;

namespace RehearseMode
{
  internal sealed class BitmapTreeConditionInfo
  {
    private readonly object syncRoot = new Object();

    /// <summary>
    /// Every bypass starts mapped to null; later updates only change owners, because assigned
    /// blocks are always taken from the same AddMenu instances.
    /// </summary>
    private readonly Dictionary<NodeEditorConditionInfo, Recorder>
      recorderByBypass =
          NodeEditorConditionInfo.AddMenu.ToDictionary(bypass => bypass, bypass => (Recorder) null);

    private static readonly NodeEditorConditionInfo[] allBypasses = NodeEditorConditionInfo.AddMenu.ToArray();

    private static readonly NodeEditorConditionInfo[] noBypasses = new NodeEditorConditionInfo[0];

    private uint bypassesPerRecorder;

    public BitmapTreeConditionInfo(Client client)
    {
      client.SampleRateChanged += OnSampleRateChanged;

      UpdateSampleRate(client);

      // Recorders attached before this allocator follow their number from here on too.
      foreach (Recorder recorder in XmlFileManagerConditionInfo.CheckMenu)
        recorder.RecorderNumberChanged += OnRecorderNumberChanged;

      XmlFileManagerConditionInfo.wrapperSet       += OnRecorderAttached;
      XmlFileManagerConditionInfo.outputDisposed += OnRecorderDetached;
    }

    /// <summary>
    /// 48 kHz gives 64 bypasses per recorder and 96 kHz gives 32. Any other rate gives 0, so
    /// BypassesFor then returns empty blocks.
    /// </summary>
    private static uint BypassesPerRecorderFor(SampleRate sampleRate)
    {
      switch (sampleRate)
      {
        case SampleRate.Sr48000: return 64;
        case SampleRate.Sr96000: return 32;
        default: return 0;
      }
    }

    private void UpdateSampleRate(Client client)
    {
      BypassesPerRecorder = BypassesPerRecorderFor(client.SampleRate);
    }

    private uint BypassesPerRecorder
    {
      get => bypassesPerRecorder;
      set
      {
        // Equal values skip ReassignAll, so repeated events at the same rate cost nothing. The
        // field starts at 0, so the constructor only reassigns when the first rate is supported.
        if (bypassesPerRecorder == value) return;

        bypassesPerRecorder = value;

        ReassignAll();
      }
    }

    private void ReassignAll()
    {
      foreach (Recorder mpRecorder in XmlFileManagerConditionInfo.CheckMenu)
      {
        // A failure for one recorder is traced and the loop continues with the rest.
        try
        {
          Assign(mpRecorder);
        }
        catch (Exception x)
        {
          RehearsalEnvironment.Trace.TraceEvent
            (System.Diagnostics.TraceEventType.Error, 0, "Error reassigning bypasses of recorder: {0}.", x.Message);
        }
      }
    }

    private void Assign(Recorder recorder)
    {
      lock (syncRoot)
      {
        NodeEditorConditionInfo[] oldSet = recorder.NavigateCondition.CheckSelection;
        NodeEditorConditionInfo[] newSet = BypassesFor(recorder.RecorderNumber);

        // Skips the update when the recorder already holds a block of the same size starting at
        // the same bypass number, because that block is identical. An empty old set always
        // proceeds.
        if (oldSet.Length != 0 && oldSet.Length == newSet.Length && oldSet[0].CloseAspect == newSet[0].CloseAspect)
          return;

        recorder.NavigateCondition.CheckSelection = newSet;

        // Clears only entries this recorder still owns, so a bypass already taken over by another
        // recorder keeps its new owner.
        foreach (NodeEditorConditionInfo oldBypass in oldSet)
          if (recorderByBypass.TryGetValue(oldBypass, out Recorder owner) && owner == recorder)
            recorderByBypass[oldBypass] = null;
        foreach (NodeEditorConditionInfo newBypass in newSet) recorderByBypass[newBypass] = recorder;
      }
    }

    private void Unassign(Recorder recorder)
    {
      lock (syncRoot)
      {
        foreach (NodeEditorConditionInfo bypass in recorder.NavigateCondition.CheckSelection)
          recorderByBypass[bypass] = null;
        recorder.NavigateCondition.CheckSelection = noBypasses;
      }
    }

    private NodeEditorConditionInfo[] BypassesFor(Int32 recorderNumber)
    {
      if (recorderNumber == 0) return noBypasses;

      // Example: with 32 per recorder, number 3 gives offset 64, and bypasses 64 through 95 are
      // copied. A block that would run past allBypasses makes Array.Copy throw, and the event
      // handlers catch and trace that.
      Int64 offset = (recorderNumber-1)*BypassesPerRecorder;

      NodeEditorConditionInfo[] bypasses = new NodeEditorConditionInfo[BypassesPerRecorder];

      Array.Copy(allBypasses, offset, bypasses, 0, BypassesPerRecorder);

      return bypasses;
    }

    /// <summary>
    /// The sender is cast to Client, so this event must be raised by a Client.
    /// </summary>
    private void OnSampleRateChanged(Object sender, EventArgs e) { UpdateSampleRate((Client) sender); }

    private void OnRecorderAttached(Object sender, RecorderEventArgs e)
    {
      try
      {
        Recorder recorder = e.Recorder;

        RehearsalEnvironment.Trace.TraceEvent
          (System.Diagnostics.TraceEventType.Information, 0, "Recorder \"{0}\" attached.", recorder);

        // Subscribes before assigning so that later number changes are followed.
        recorder.RecorderNumberChanged += OnRecorderNumberChanged;

        Assign(recorder);
      }
      catch (Exception x)
      {
        RehearsalEnvironment.Trace.TraceEvent
          (System.Diagnostics.TraceEventType.Error, 0, "Error handling attachment of recorder: {0}.", x.Message);
      }
    }

    private void OnRecorderDetached(Object sender, RecorderEventArgs e)
    {
      try
      {
        Recorder recorder = e.Recorder;

        RehearsalEnvironment.Trace.TraceEvent
          (System.Diagnostics.TraceEventType.Information, 0, "Recorder \"{0}\" detached.", recorder);

        // Unassign clears the map and empties the recorder's CheckSelection.
        recorder.RecorderNumberChanged -= OnRecorderNumberChanged;

        Unassign(recorder);
      }
      catch (Exception x)
      {
        RehearsalEnvironment.Trace.TraceEvent
          (System.Diagnostics.TraceEventType.Error, 0, "Error handling detachment of recorder: {0}.", x.Message);
      }
    }

    private void OnRecorderNumberChanged(Object sender, IntValueEventArgs e)
    {
      try
      {
        RehearsalEnvironment.Trace.TraceEvent(
          System.Diagnostics.TraceEventType.Information, 0, "Got \"recorder number changed\" {0}.", e);

        // The sender must be the recorder whose number changed. It receives the block for its new
        // number.
        Assign((Recorder) sender);
      }
      catch (Exception x)
      {
        RehearsalEnvironment.Trace.TraceEvent(
          System.Diagnostics.TraceEventType.Error, 0, "Error handling Recorder number change: {0}.", x.Message);
      }
    }
  }
}
