using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice
{
  /// <summary>
  /// Base class of a host to which device drivers are attached.
  /// </summary>
  public abstract class OutlineSetServerLayout : RegistryScopeServerLayout
  {
    #region Abstract
    /// <summary>
    /// Generates a name for a device.
    /// </summary>
    /// <param name="deviceDriver">Device for which to generate a name.</param>
    /// <returns>Device name.</returns>
    public abstract string BuildDeviceName(DeviceOptionsServerLayout deviceDriver);

    /// <summary>
    /// Device driver identification number.
    /// </summary>
    /// <remarks>
    /// Each device driver must have a unique identification number.
    /// </remarks>
    public abstract int Id { get; }
    #endregion

    #region Trace
    /// <summary>
    /// Trace source.
    /// </summary>
    protected static readonly SeverityTraceSource firstName = new SeverityTraceSource("IODevice.DevicesHost", true);
    /// <summary>
    /// True if the driver is not running in a console.
    /// </summary>
    public static bool DisconnectEditor
    {
      get
      {
        // Both flags must be off; a forced console mode counts as running in a console.
        return !ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole;
      }
    }
    #endregion

    #region Private Fields
    private readonly AddinSerializerServerLayout attachedDevices = new AddinSerializerServerLayout();
    private readonly AddinSerializerServerLayout hostedDevices = new AddinSerializerServerLayout();
    private NetworkStatus networkStatus;
    private bool acceptsAttachments;
    private readonly OutlineFactoryServerLayout nameGenerator = new OutlineFactoryServerLayout();
    #endregion

    #region Ctor functions
    /// <summary>
    /// Ctor.
    /// </summary>
    protected OutlineSetServerLayout()
    {
      // The watcher's subscription to the hosted store keeps it alive, so no reference needs to be
      // held here.
      new ClientTokenServerLayout(InsertSymbol);
    }
    #endregion

    #region Properties
    /// <summary>
    /// Name generator providing new names.
    /// </summary>
    public OutlineFactoryServerLayout SortReference
    {
      get
      {
        return this.nameGenerator;
      }
    }

    /// <summary>
    /// Network status. A change raises <see cref="nextLock"/>.
    /// </summary>
    public NetworkStatus CleanAddin
    {
      get
      {
        return this.networkStatus;
      }
      protected set
      {
        // Assigning the current value raises no event.
        if (this.networkStatus == value)
          return;

        this.networkStatus = value;
        RaiseNetworkStatusChanged();
      }
    }
    /// <summary>
    /// Gets or sets a value indicating whether the driver accepts
    /// attachments.
    /// </summary>
    /// <remarks>
    /// A change calls <see cref="RefreshAttachedDevices"/>.
    /// </remarks>
    public bool GenerateOutline
    {
      get
      {
        return this.acceptsAttachments;
      }
      set
      {
        // Setting the same value again does not trigger a refresh.
        if (this.acceptsAttachments == value)
          return;

        this.acceptsAttachments = value;
        RefreshAttachedDevices();
      }
    }
    /// <summary>
    /// Supported device classifications.
    /// </summary>
    /// <remarks>
    /// Setting the value raises <see cref="idHandle"/>.
    /// </remarks>
    public virtual IEnumerable<Classification> SupportedClassifications
    {
      get
      {
        return this.supportedClassifications;
      }
      // Unlike the other setters, this raises the event on every assignment, even for an equal
      // value.
      set
      {
        this.supportedClassifications = value;
        IncreaseWindow();
      }
    }
    private IEnumerable<Classification> supportedClassifications = Enumerable.Empty<Classification>();
    /// <summary>
    /// Device attachment dictionary.
    /// </summary>
    public AddinSerializerServerLayout AttachNode
    {
      get
      {
        return this.attachedDevices;
      }
    }
    /// <summary>
    /// Container for hosted devices.
    /// </summary>
    public AddinSerializerServerLayout InsertSymbol
    {
      get
      {
        return this.hostedDevices;
      }
    }
    #endregion

    #region Public Functions
    /// <summary>
    /// Attaches a device driver to the devices host.
    /// </summary>
    /// <param name="device">Device driver to attach.</param>
    /// <returns>True if successful, false otherwise.</returns>
    public bool NavigateDialog(DeviceOptionsServerLayout device)
    {
      firstName.TraceEvent(TraceEventType.Start, 0, "{0} AttachDevice({1})", this, device);
      if (!GenerateOutline)
      {
        firstName.TraceEvent(TraceEventType.Information, 0, "{0} AttachDevice({1}) not accepting attachments", this, device);
        return false;
      }

      if (!DeviceMayBeAttached(device))
      {
        PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Warning, 0, "Device \"{0}\" is not permitted to be attached", device);
        return false;
      }

      try
      {
        // If the device cannot be attached, it is placed in the hosted store as a conflicting
        // device; that still counts as success.
        if (!this.attachedDevices.SortReference(device))
        {
          if (this.hostedDevices.SortReference(device))
          {
            PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "Attached conflicting device \"{0}\"", device);
            return true;
          }
          // Fails only when neither store accepts the device.
          firstName.TraceEvent(TraceEventType.Error, 0, "{0} AttachDevice(\"{1}\") detected a problem attaching device", this, device);
          return false;
        }
        return true;
      }
      finally
      {
        // The stop event is logged on every exit path, including the early returns inside the try.
        firstName.TraceEvent(TraceEventType.Stop, 0, "{0} AttachDevice({1})", this, device);
      }
    }

    /// <summary>
    /// Check if a device may be attached.
    /// </summary>
    /// <param name="device"></param>
    /// <returns>True by default.</returns>
    /// <remarks>Derived driver may override this function.</remarks>
    protected virtual bool DeviceMayBeAttached(DeviceOptionsServerLayout device)
    {
      return true;
    }

    /// <summary>
    /// Get a device by ordinal.
    /// </summary>
    /// <param name="ordinal">Ordinal to look for.</param>
    /// <returns>Device or null.</returns>
    public DeviceOptionsServerLayout CheckMenuItem(int ordinal)
    {
      return this.attachedDevices.DisableWindow(ordinal);
    }

    /// <summary>
    /// Called when <see cref="GenerateOutline"/> changes.
    /// </summary>
    public virtual void RefreshAttachedDevices() { }

    /// <summary>
    /// Removes devices.
    /// </summary>
    /// <param name="option">Determines how devices are removed.</param>
    public void ClearMenu(AddinSerializerServerLayout.PartitionConverterServerLayout option = AddinSerializerServerLayout.PartitionConverterServerLayout.nextPropStore)
    {
      PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Verbose, 0, "{0} purging all devices (policy: {1})", this, option);

      // Hosted devices are removed from the store and disposed before attached devices are.
      var devicesToPurge = this.InsertSymbol.InsertSymbol(option);

      foreach (var device in devicesToPurge)
      {
        PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "Purging conflicting device \"{0}\"", device);

        device.Dispose();
      }

      foreach (var device in this.AttachNode.InsertSymbol(option))
      {
        PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "Purging hosted device \"{0}\"", device);

        device.Dispose();
      }

      // Only the default policy checks the hosted devices that remain after purging.
      if (option == AddinSerializerServerLayout.PartitionConverterServerLayout.nextPropStore)
      {
        CheckRemainingDevices();
      }
    }

    private void CheckRemainingDevices()
    {
      // Iterates over a copy so the store can change while each device is checked.
      foreach (var device in this.InsertSymbol
                                 .ToArray())
      {
        using (var pathStream = new PathStreamServerLayout(this, device.DisableNode))
        {
          switch (pathStream.UncheckMethod())
          {
            case Conflict.Status.NotExist:
            case Conflict.Status.Passed:
            case Conflict.Status.Failed:
              continue;

            // Any status other than the three listed throws, so a new status value must be handled
            // here.
            default:
              throw new ArgumentOutOfRangeException();
          }

        }
      }
    }
    #endregion

    #region Events
    public event EventHandler<DeviceClassificationsEventArgs> idHandle
    {
      add
      {
        // Lock-free subscribe: retries until no other thread has replaced the delegate between the
        // read and the swap.
        for (;;)
        {
          var @ref = classificationsChanged;
          var update = (EventHandler<DeviceClassificationsEventArgs>)Delegate.Combine(@ref, value);
          if (System.Threading.Interlocked.CompareExchange(ref classificationsChanged, update, @ref) == @ref)
            break;
        }
      }
      remove
      {
        for (;;)
        {
          var @ref = classificationsChanged;
          var update = (EventHandler<DeviceClassificationsEventArgs>)Delegate.Remove(@ref, value);
          if (System.Threading.Interlocked.CompareExchange(ref classificationsChanged, update, @ref) == @ref)
            break;
        }
      }
    }

    protected void IncreaseWindow()
    {
      // Copying the delegate first keeps a concurrent unsubscribe from nulling it between the
      // check and the call.
      var temp = classificationsChanged;
      if (temp != null)
      {
        // Subscribers receive an array snapshot of the classifications, not the live sequence.
        temp(this, new DeviceClassificationsEventArgs(this.SupportedClassifications.ToArray()));
      }
    }

    public event EventHandler nextLock
    {
      add
      {
        for (;;)
        {
          var @ref = networkStatusChanged;
          var update = (EventHandler)Delegate.Combine(@ref, value);
          if (System.Threading.Interlocked.CompareExchange(ref networkStatusChanged, update, @ref) == @ref)
            break;
        }
      }
      remove
      {
        for (;;)
        {
          var @ref = networkStatusChanged;
          var update = (EventHandler)Delegate.Remove(@ref, value);
          if (System.Threading.Interlocked.CompareExchange(ref networkStatusChanged, update, @ref) == @ref)
            break;
        }
      }
    }
    private EventHandler<DeviceClassificationsEventArgs> classificationsChanged;
    private void RaiseNetworkStatusChanged()
    {
      var temp = networkStatusChanged;
      if (temp != null)
      {
        temp(this, EventArgs.Empty);
      }
    }

    private EventHandler networkStatusChanged;
    #endregion
  }
}
