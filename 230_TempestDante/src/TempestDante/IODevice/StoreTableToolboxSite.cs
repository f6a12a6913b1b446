namespace PRIRORA.TempestDante.IODevice
{
  using System;
  using PRIRORA.IODevice.Control;
  using PRIRORA.TempestDante.IODevice.Control;
  using PRIRORA.TempestDante.Metering;

  /// <summary>
  /// A parameter controller for an individual signal overload flag on a <see cref="DanteMetersDevice"/> instance.
  /// </summary>
  internal sealed class StoreTableToolboxSite : SignalOverloadFlagDeviceParameter, IHandlesSignalOverload
  {
    /// <summary>
    /// The registry against which the control listens for edges on the signal overload state.
    /// </summary>
    private SignalOverloadListenerRegistry overloadRegistry;

    /// <summary>
    /// The callback that will be invoked to potentially reset the latched overload state in the back-end for the associated meter.
    /// </summary>
    private Func<IHandlesSignalOverload, bool> resetLatchedOverloadCallback;

    /// <summary>
    /// Initializes a new instance of the <see cref="StoreTableToolboxSite"/> that represents the meter overload flag for a certain meter in the system context and will interact with the specified hooks.
    /// </summary>
    /// <param name="context">
    /// The parameter context for the bundled parameters in the system.
    /// </param>
    /// <param name="registry">
    /// The <see cref="SignalOverloadListenerRegistry" /> with which the control instance will register itself to potentially listen for overloads/resets.
    /// May not be <c><see langword="null"/></c>.
    /// </param>
    public StoreTableToolboxSite(ParameterContext context, SignalOverloadListenerRegistry registry)
      : base(context)
    {
      // The parameter takes its name from the context.
      this.Name = context.Name;
      
      overloadRegistry = registry;
    }

    /// <summary>
    /// The overload registry identifies this handler by the cached meter slot number.
    /// </summary>
    int IHandlesSignalOverload.MeterSlotNumber { get { return CachedMeterSlotNumber; } }

    void IHandlesSignalOverload.HandleOverload()
    {
      // An overload edge from the registry sets this flag through ApplyFormattedValue.
      ApplyFormattedValue(true, true);
    }

    public Func<IHandlesSignalOverload, bool> ResetLatchedOverloadCallback
    {
      get
      {
        return resetLatchedOverloadCallback;
      }
      set
      {
        resetLatchedOverloadCallback = value;
      }
    }

    protected override void OnSlotNumberInvalidated()
    {
      SignalOverloadListenerRegistry registry = overloadRegistry;
      // Registration follows slot validity. The handler is removed when the slot becomes invalid
      // and registered again on validation. After dispose the registry is null, so both calls do
      // nothing.
      if (registry == null) return;

      registry.DeregisterHandler(this);
    }

    protected override void OnSlotNumberValidated()
    {
      SignalOverloadListenerRegistry registry = overloadRegistry;
      if (registry == null) return;

      registry.RegisterHandler(this);
    }

    protected override bool ResetLatchedOverload()
    {
      var callback = ResetLatchedOverloadCallback;
      // Without a callback, the reset reports false.
      return callback != null && callback(this);
    }

    protected override void Dispose(bool disposing)
    {
      try
      {
        if (disposing)
        {
          // The callback is cleared and the handler deregistered before base disposal.
          // Deregistration happens only while the slot is valid, because only then is the handler
          // registered.
          ResetLatchedOverloadCallback = null;
          var registry = overloadRegistry;

          if (registry != null && SlotNumberValid)
          {
            registry.DeregisterHandler(this);
          }
          overloadRegistry = null;
        }
      }
      finally
      {
        base.Dispose(disposing);
      }
    }
  }
}
