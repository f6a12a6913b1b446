using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkUtils
{
  /// <summary>
  /// Adapter hardware of a console: the platform's detection rules pick its embedded adapters out
  /// of the physical adapters WMI lists, polling until every detectable adapter has been found or
  /// the polls run out.
  /// </summary>
  public class EmbeddedHardware : AdapterHardware
  {
    private const string PhysicalAdaptersQueryStr = @"SELECT * FROM Win32_NetworkAdapter WHERE PhysicalAdapter=""True""";
    private const int PollIntervalMillis = 1000;
    private const int SlowWarningPollCount = 10;
    private const int MaxPollCount = 60;

    private readonly HashSet<NetAdapterId> m_detectedIds = new HashSet<NetAdapterId>();
    private readonly List<SettingsRestore> m_restorers = new List<SettingsRestore>();
    private bool m_detectionFinished;

    public EmbeddedHardware(ProductHardwarePlatform platform, IEnumerable<NetAdapterId> restorableAdapterIds)
      : base(platform, restorableAdapterIds)
    {
    }

    public override bool AllAdaptersDetectionFinished
    {
      get { lock (m_lock) { return m_detectionFinished; } }
    }

    /// <summary>
    /// Starts detection on its own thread and returns at once; DetectionFinished tells when it is
    /// over.
    /// </summary>
    public override void DetectAdapters(DetectionScope scope)
    {
      AdapterDetectionScope = scope;
      var thread = new Thread(DetectionLoop) { IsBackground = true };
      thread.Start();
    }

    private void DetectionLoop()
    {
      try
      {
        ThreadManager.AddAndSetDebugName("EmbeddedHardware detection");
        var ids = DetectionInfo.DetectableAdapterIds().ToList();
        for (int poll = 1; poll <= MaxPollCount && !AllDetected(ids); ++poll)
        {
          using (var query = new WmiQuery(PhysicalAdaptersQueryStr, Trace))
          {
            query.Run();
            var mobs = query.ResultsList;
            foreach (var id in ids.Where(id => !IsDetected(id)))
            {
              DetectionInfo.DetectAdapter(id, mobs);
            }
          }

          if (AllDetected(ids))
          {
            break;
          }
          if (poll == SlowWarningPollCount)
          {
            Trace.TraceEvent(TraceEventType.Warning, 0, "DetectAdapters: adapters still missing after {0} polls", poll);
            OnAdapterDetectionIsSlowWarning(this, EventArgs.Empty);
          }
          Thread.Sleep(PollIntervalMillis);
        }
      }
      catch (Exception e)
      {
        Trace.TraceEvent(TraceEventType.Error, 0, "DetectAdapters threw {0}", e);
      }
      finally
      {
        FinishDetection();
        ThreadManager.ClearDebugName();
      }
    }

    private void FinishDetection()
    {
      lock (m_lock)
      {
        m_detectionFinished = true;
      }
      Singleton<SettingsChangeWatcher>.Instance.ForceCheckForSettingsChanges();
      OnAllAdaptersDetectionFinishedChanged();
    }

    private bool IsDetected(NetAdapterId id)
    {
      lock (m_lock)
      {
        return m_detectedIds.Contains(id);
      }
    }

    private bool AllDetected(IEnumerable<NetAdapterId> ids)
    {
      return ids.All(IsDetected);
    }

    /// <summary>
    /// The first adapter found for an id is taken; the adapter's settings are checked (and a bad
    /// status fixed), and restored from file when its id is restorable.
    /// </summary>
    protected override void OnAdapterDetected(object o, NetAdapterHwDetectionDataEventArgs e)
    {
      AdapterConfig config;
      lock (m_lock)
      {
        if (!m_detectedIds.Add(e.Id))
        {
          Trace.TraceEvent(TraceEventType.Warning, 0, "OnAdapterDetected: {0} already detected, ignoring {1}", e.Id, e);
          return;
        }
        config = GetAdapterConfig(e.Id);
      }

      Trace.TraceEvent(TraceEventType.Information, 0, "OnAdapterDetected: {0}", e);
      config.InitialiseFromDetectedGuid(e.GuidStr, e.WmiManagementObject);
      Singleton<SettingsChangeWatcher>.Instance.AddChangeReceiver(config);
      config.CheckAvailabilityStatus(true);

      if (RestorableAdapterIds != null && RestorableAdapterIds.Contains(e.Id))
      {
        var restorer = new SettingsRestore();
        lock (m_lock)
        {
          m_restorers.Add(restorer);
        }
        restorer.TryRestore(config);
      }
    }
  }
}
