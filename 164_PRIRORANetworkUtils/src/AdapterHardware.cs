/*
 * Base class for platform-specific network adapter hardware. The constructor picks an
 * AdapterDetection implementation for the hardware platform, subscribes the derived class's
 * OnAdapterDetected handler to it, and creates one AdapterConfig for each id that the detection
 * reports as detectable. Derived classes implement DetectAdapters and
 * AllAdaptersDetectionFinished, and raise both events through the protected On... methods, which
 * log handler exceptions and swallow them. The constructor's order matters:
 * SetupDetectionForPlatform must run first, because the subscription and CreateAdapters both read
 * DetectionInfo.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkUtils
{
  public abstract class AdapterHardware
  {
    protected static SeverityTraceSource Trace { get; } = 
      new SeverityTraceSource(nameof(AdapterHardware), SourceLevels.Information);

    public abstract bool AllAdaptersDetectionFinished { get; }

    private event EventHandler m_allAdaptersDetectionFinishedChanged;
    /// <summary>
    /// A handler added after detection has finished is not stored: it is invoked straight away, on
    /// the subscribing thread and while m_lock is held. Any removal throws
    /// InvalidOperationException.
    /// </summary>
    public event EventHandler AllAdaptersDetectionFinishedChanged
    {
      add
      {
        lock (m_lock)
        {
          if (AllAdaptersDetectionFinished)
          {
            // call this straight away rather than waiting to get lock
            // otherwise this can happen:
            // 1) we're in the process of detecting in a separate thread
            // 2) that thread finishes and calls on AllAdaptersDetectionFinishedChanged
            // 3) that thread gets the lock, then calls m_allAdaptersDetectionFinishedChanged
            //    which is null
            // 4) meanwhile, caller calls this method, but is blocked awaiting the lock
            // 5) that thread releases the lock
            // 6) the caller gets the lock, and then sets m_allAdaptersDetectionFinishedChanged
            // 7) we never notify this caller that we've finished
            value.Invoke(this, EventArgs.Empty);
          }
          else
          {
            m_allAdaptersDetectionFinishedChanged += value;      
          }
        }
      }
      remove { throw new InvalidOperationException(); }
    }

    public event EventHandler AdapterDetectionIsSlowWarning;

    public DetectionScope AdapterDetectionScope { get; protected set; }

    public TalberenAdapterUtils TalberenAdapters { get; private set; }

    protected AdapterDetection DetectionInfo { get; private set; }

    protected ProductHardwarePlatform HardwarePlatform { get; private set; }

    protected IEnumerable<NetAdapterId> RestorableAdapterIds { get; private set; }

    /// <summary>
    /// Guards the m_adapters lookups and the finished-event subscription; because it is protected,
    /// derived classes can take the same lock.
    /// </summary>
    protected readonly object m_lock = new object();

    public abstract void DetectAdapters(DetectionScope scope);

    protected AdapterHardware(ProductHardwarePlatform platform, IEnumerable<NetAdapterId> restorableAdapterIds = null)
    {
      HardwarePlatform = platform;
      RestorableAdapterIds = restorableAdapterIds;

      SetupDetectionForPlatform();

      DetectionInfo.AdapterDetected += OnAdapterDetected;

      CreateAdapters();
    }

    public AdapterConfig GetAdapterConfig(NetAdapterId id)
    {
      lock (m_lock)
      {
        // Returns null for any id that DetectableAdapterIds did not list, since only those ids get
        // an AdapterConfig.
        return m_adapters.ContainsKey(id) ? m_adapters[id] : null;
      }
    }

    protected IEnumerable<AdapterConfig> GetAllAdapters()
    {
      lock (m_lock)
      {
        return m_adapters.Values;
      }
    }

    private readonly Dictionary<NetAdapterId, AdapterConfig> m_adapters = new Dictionary<NetAdapterId, AdapterConfig>();

    private void CreateAdapters()
    {
      foreach (var id in DetectionInfo.DetectableAdapterIds())
      {
        Trace.TraceEvent(TraceEventType.Verbose, 0, "CreateAdapters: creating adapter instance {0}", id);
        // Dictionary.Add throws ArgumentException if DetectableAdapterIds yields the same id
        // twice.
        m_adapters.Add(id, new AdapterConfig(id));
      }
    }

    protected abstract void OnAdapterDetected(object o, NetAdapterHwDetectionDataEventArgs e);

    private void SetupDetectionForPlatform()
    {
      // The Live file structure counts as embedded for the Talberen utilities, independent of the
      // hardware platform chosen below.
      var isEmbedded = SystemFilePaths.AppProductFileStructure == SystemFilePaths.ProductFileStructure.TempestLive;
      TalberenAdapters = new TalberenAdapterUtils(isEmbedded);
      // The four known platforms are checked in turn; any other value logs an error and uses
      // FallbackAdapterDetection, so DetectionInfo is never null after this method.
      if (HardwarePlatform == ProductHardwarePlatform.BroadcastConsole)
      {
        DetectionInfo = new BroadcastAdapterDetection();
        return;
      }
      if (HardwarePlatform == ProductHardwarePlatform.BroadcastMeterbridge)
      {
        DetectionInfo = new MeterBridgeAdapterDetection();
        return;
      }
      if (HardwarePlatform == ProductHardwarePlatform.LiveConsole)
      {
        DetectionInfo = new LiveAdapterDetection();
        return;
      }
      if (HardwarePlatform == ProductHardwarePlatform.PC)
      {
        DetectionInfo = new TalberenAdapterDetection();
        return;
      }
      Trace.TraceEvent(TraceEventType.Error, 0, "SetupDetectionForPlatform: unknown platform {0}", HardwarePlatform);
      DetectionInfo = new FallbackAdapterDetection();
    }

    protected void OnAllAdaptersDetectionFinishedChanged()
    {
      try
      {
        // Stored handlers run synchronously on the caller's thread; if one throws, the exception
        // is logged and the handlers after it in the invocation list are not called.
        m_allAdaptersDetectionFinishedChanged?.Invoke(this, EventArgs.Empty);
      }
      catch (Exception e)
      {
        Trace.TraceEvent(TraceEventType.Error, 0, $"{nameof(OnAllAdaptersDetectionFinishedChanged)} threw: {e}");
      }
    }

    protected void OnAdapterDetectionIsSlowWarning(object sender, EventArgs eventArgs)
    {
      try
      {
        // The sender and arguments are passed on unchanged, so handlers see the original sender
        // rather than this object.
        AdapterDetectionIsSlowWarning?.Invoke(sender, eventArgs);
      }
      catch (Exception e)
      {
        Trace.TraceEvent(TraceEventType.Error, 0, $"{nameof(OnAdapterDetectionIsSlowWarning)} threw: {e}");
      }
    }
  }
}
