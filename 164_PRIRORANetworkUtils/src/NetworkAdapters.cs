/*
 * Process-wide singleton that forwards to a single AdapterHardware instance. DetectAdapters must
 * be called first: until then m_adapterHardware is null, GetAdapterConfig throws
 * InvalidOperationException, and the other properties and events forward to it without a null
 * check. Later DetectAdapters calls do nothing, so the scope, platform and ids from the first call
 * stay in effect.
 */
using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkUtils
{
  public class NetworkAdapters : Singleton<NetworkAdapters>
  {
    private AdapterHardware m_adapterHardware;

    public NetworkAdapters()
    {
    }

    #region Public API

    public TalberenAdapterUtils TalberenAdapters => m_adapterHardware.TalberenAdapters;

    public DetectionScope AdapterDetectionScope => m_adapterHardware.AdapterDetectionScope;

    public event EventHandler DetectionFinished
    {
      add { m_adapterHardware.AllAdaptersDetectionFinishedChanged += value; }
      // This forwards to AllAdaptersDetectionFinishedChanged, whose remove accessor always throws
      // InvalidOperationException.
      remove { m_adapterHardware.AllAdaptersDetectionFinishedChanged -= value; }
    }

    public event EventHandler DetectionIsSlowWarning
    {
      add { m_adapterHardware.AdapterDetectionIsSlowWarning += value; }
      remove { m_adapterHardware.AdapterDetectionIsSlowWarning -= value; }
    }

    public AdapterConfig GetAdapterConfig(NetAdapterId id)
    {
      if (m_adapterHardware == null)
      {
        throw new InvalidOperationException("Cannot get adapter information before detection has started.");
      }

      return m_adapterHardware.GetAdapterConfig(id);
    }

    public void DetectAdapters(DetectionScope scope, 
                               ProductHardwarePlatform platform,
                               IEnumerable<NetAdapterId> restorableAdapterIds = null)
    {
      if (m_adapterHardware == null)
      {
        // Talberen/desktop platforms, and machines without embedded network hardware, always get
        // TalberenHardware, which ignores the restorable ids.
        m_adapterHardware = ProcessUtil.HasEmbeddedNetworkHardware && platform != ProductHardwarePlatform.PC ?
          (AdapterHardware)new EmbeddedHardware(platform, restorableAdapterIds) : 
          new TalberenHardware();

        m_adapterHardware.DetectAdapters(scope);

        // The RootCmds instance is not kept; it is created only once detection has been started.
        new RootCmds();
      }
    }

    #endregion
  }
}
