using System;
using System.Diagnostics;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkUtils
{
  /// <summary>
  /// Adapter hardware of a PC: the one LAN adapter is the one the user chose (saved by name), or
  /// else the best non-embedded adapter; detection is a single pass.
  /// </summary>
  public class TalberenHardware : AdapterHardware
  {
    private const string PhysicalAdaptersQueryStr = @"SELECT * FROM Win32_NetworkAdapter WHERE PhysicalAdapter=""True""";
    private const string ConfigQueryStr = @"SELECT * FROM Win32_NetworkAdapterConfiguration";

    private bool m_detectionFinished;

    public TalberenHardware()
      : base(ProductHardwarePlatform.PC)
    {
    }

    public override bool AllAdaptersDetectionFinished
    {
      get { lock (m_lock) { return m_detectionFinished; } }
    }

    public override void DetectAdapters(DetectionScope scope)
    {
      AdapterDetectionScope = scope;
      try
      {
        using (var adapterQuery = new WmiQuery(PhysicalAdaptersQueryStr, Trace))
        using (var configQuery = new WmiQuery(ConfigQueryStr, Trace))
        {
          adapterQuery.Run();
          configQuery.Run();
          var lanAdapter = TalberenAdapters.GetDetectedTalberenLanAdapter(adapterQuery.ResultsList, configQuery.ResultsList);
          if (lanAdapter != null)
          {
            DetectionInfo.AddAdapter(NetAdapterId.Lan, lanAdapter);
            TalberenAdapters.SaveInitialDetectedAdapterName();
          }
          else
          {
            Trace.TraceEvent(TraceEventType.Warning, 0, "DetectAdapters: no LAN adapter was found");
          }
        }
      }
      catch (Exception e)
      {
        Trace.TraceEvent(TraceEventType.Error, 0, "DetectAdapters threw {0}", e);
      }

      lock (m_lock)
      {
        m_detectionFinished = true;
      }
      Singleton<SettingsChangeWatcher>.Instance.ForceCheckForSettingsChanges();
      OnAllAdaptersDetectionFinishedChanged();
    }

    /// <summary>
    /// The user's adapter is only read and watched: its status is not "fixed" as an embedded
    /// adapter's would be.
    /// </summary>
    protected override void OnAdapterDetected(object o, NetAdapterHwDetectionDataEventArgs e)
    {
      var config = GetAdapterConfig(e.Id);
      Trace.TraceEvent(TraceEventType.Information, 0, "OnAdapterDetected: {0}", e);
      config.InitialiseFromDetectedGuid(e.GuidStr, e.WmiManagementObject);
      Singleton<SettingsChangeWatcher>.Instance.AddChangeReceiver(config);
      config.CheckAvailabilityStatus(false);
    }
  }
}
