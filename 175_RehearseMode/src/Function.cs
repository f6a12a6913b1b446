/*
 * Four function blocks publish recorder state. The first lights an LED while any recorder in
 * OutlineLayoutServerLayout.DisconnectAspect has DisableWindow set. The second publishes the
 * numbers from an XmlFileEventArgsServerLayout that no registered recorder's ExitActivator already
 * holds. These two recompute from scratch on every event they hear and ignore Input, so they act
 * only as outputs. The other two each mirror one PageStreamServerLayout assigned through
 * LoadAspect, one as a real number taken from ExitActivator and one as a bool taken from
 * DisableWindow, and each writes its configured value back to that stream in UpdateHardware.
 */
namespace RehearseMode {
  using System;
  using System.Linq;
  using PRIRORA.AssignerLib;
  using PRIRORA.GenericFunctionLib;
  using PRIRORA.SolraLor;
  using PRIRORA.NetworkTypes;
  using PRIRORA.NetworkTypes.RoutingAssignerArgs;
  using PRIRORA.RoutingEngine;

  //
  // AnyRecorderInRehearseMode.
  //
  // This asserted when any recorder is in rehearse mode.
  //
  public sealed class ActivatorConverterServerLayout: AssignerFunction {
    //
    // Constructor.
    //
    internal ActivatorConverterServerLayout(
    ): base(
      "AnyRecorderInRehearseMode",
      AssignerRegularity.LedType,
      0, 0,
      DisplayAs.LedSigned,
      null,
      InputValidity.AttachItem,
      OutputValidity.MustConnect,
      DisplayUnits.AttributeName,
      LedColourType.ConnectType,
      true
    ) {
      AddLegends(new[] {"RM", "Any Rehearse Mode"});
      // Recorders attached later are hooked by OnRecorderAttached, so the loop below only has to
      // hook the recorders that are already present.
      OutlineLayoutServerLayout.syncObjectCache   += OnRecorderAttached;
      OutlineLayoutServerLayout.activeManager += OnRecorderDetached;
      foreach(var recorder in OutlineLayoutServerLayout.DisconnectAspect) {
        recorder.handlerDisposed += OnRehearseModeChanged;
      }
      // The initial scan gives the displays a value straight away instead of leaving them unset
      // until the first recorder event.
      ScanRecorders();
    }


    //
    // Handle attachment of recorders.
    //
    //
    void OnRecorderAttached(object sender, ControlTypeServerLayout args) {
      // Any exception is traced and swallowed here, so it never reaches the code that raised the
      // attach event.
      try {
        var recorder = args.LoadPage;
        recorder.handlerDisposed += OnRehearseModeChanged;
        ScanRecorders();
      }
      catch(Exception ex) {
        EmulatorHelperServerLayout.syncObjectCache.TraceEvent(
          System.Diagnostics.TraceEventType.Error, 0,
          "Error handling attachment of recorder: {0}",
          ex.Message
        );
      }
    }


    //
    // Handle detachment of recorders.
    //
    void OnRecorderDetached(object sender, ControlTypeServerLayout args) {
      try {
        var recorder = args.LoadPage;
        // Unhooking stops later flag changes on the detached recorder from triggering rescans.
        recorder.handlerDisposed -= OnRehearseModeChanged;
        ScanRecorders();
      }
      catch(Exception ex) {
        EmulatorHelperServerLayout.syncObjectCache.TraceEvent(
          System.Diagnostics.TraceEventType.Error, 0,
          "Error handling detachment of recorder: {0}",
          ex.Message
        );
      }
    }


    //
    // Handle change of RM in recorders.
    //
    void OnRehearseModeChanged(object sender, System.EventArgs args) {
      try {
        ScanRecorders();
      }
      catch(Exception ex) {
        EmulatorHelperServerLayout.syncObjectCache.TraceEvent(
          System.Diagnostics.TraceEventType.Error, 0,
          "Error handling Rehearse Mode change of recorder: {0}",
          ex.Message
        );
      }
    }


    //
    // Scan attachments.
    //
    void ScanRecorders() {
      // Any is false on an empty collection, so with no recorders the LED is sent Off; with three
      // recorders where only the second has DisableWindow set, the result is true and On is sent.
      this.anyInRehearseMode = OutlineLayoutServerLayout.DisconnectAspect.Any(
        r => r.DisableWindow
      );

      SendToDisplays(
        this.anyInRehearseMode ? LedValueEventArgs.On : LedValueEventArgs.Off
      );
    }


    //
    // Override of input: we don't make subscriber, so nobody
    // can write to us.
    //
    protected override void Input(ValueEventArgs e) {
    }


    /// <summary>
    /// Cached result of the last scan, written only by ScanRecorders.
    /// </summary>
    bool anyInRehearseMode;
  }


  //
  // used to make an object to manage the AvailableRecorderNumbers function block.
  //
  sealed class TreeNodeTreeServerLayout: AssignerFunction {
    //
    // Constructor.
    //


    public TreeNodeTreeServerLayout(XmlFileEventArgsServerLayout numbers)
    : base(
      "AvailableRecorderNumbers",
      AssignerRegularity.LedType,
      0, 0,
      DisplayAs.IntListIdLabel,
      null,
      InputValidity.AttachItem,
      OutputValidity.MustConnect,
      DisplayUnits.AttributeName,
      LedColourType.ConnectType,
      true
    ) {
      // The field is set before the event hooks and the first update, because
      // UpdateAvailableNumbers reads it.
      recorderNumbers = numbers;
      OutlineLayoutServerLayout.firstName                  += OnRecorderRegistered;
      numbers.reasonHandleAndsyncObjectCache += OnNumbersChanged;
      // The first update publishes the list immediately rather than waiting for a registration or
      // a change in the numbers.
      UpdateAvailableNumbers();
    }


    //
    // Recorder register source event.
    //
    void OnRecorderRegistered(object sender, System.EventArgs args) {
      UpdateAvailableNumbers();
    }


    //
    // Function data change event.
    //
    void OnNumbersChanged(object sender, IntListValueEventArgs args) {
      UpdateAvailableNumbers();
    }


    //
    // Send the numbers not taken by any registered recorder.
    //
    void UpdateAvailableNumbers()
    {
      var all= recorderNumbers.QuoteXmlFile;
      // The query is lazy and is evaluated by Except on the next line, so it reads the current
      // registrations at every update.
      var taken= OutlineLayoutServerLayout.QuoteReference.Select(r => r.ExitActivator);
      // Except yields distinct values in first-seen order, so all {1, 2, 3, 3} with taken {2}
      // gives {1, 3}; a taken number that is absent from all has no effect.
      var available = all.Except(taken).ToList();
      this.SendToDisplays(new IntListValueEventArgs(available));
    }


    //
    // Override of input: we don't make subscriber, so nobody
    // can write to us.
    //
    protected override void Input(ValueEventArgs e) {
    }

    readonly XmlFileEventArgsServerLayout recorderNumbers;
  }


  //
  // RecorderNumber function block.
  //
  public class TextFileHelperServerLayout: ActivityProvider {
    /// <summary>
    /// The initial value is also restored whenever the attached stream is removed.
    /// </summary>
    const int InitialValue = 0;

    const int ResponseDelay = 0;

    const int UpdateFrequency = 8;

    //
    // Constructor.
    //
    public TextFileHelperServerLayout(FunctionId id)
    : base(
      new RealValueEventArgs(InitialValue),
      ResponseDelay,
      UpdateFrequency,
      double.NaN, double.NaN
    ) {
      ReduceDatabase(
        new XmlFileConverter(
          id,
          DisplayAs.IntIdLabel,
          Names,
          this,
          false,
          ScaleType.LinearNumberedList,
          double.NaN,
          double.NaN,
          1,
          DisplayUnits.AttributeName
        ),
        new BitmapLayout(this, GenericStorageProjectItemType.Real),
        new DeploymentScope(this)
      );
      // The block starts as AttachItem; the LoadAspect setter switches it to MustConnect while a
      // stream is attached and back again when it is removed.
      GenericAssignerFunction.SetInputValidity(
        InputValidity.AttachItem,
        true
      );
    }

    static readonly string[] Names = new[] {"RecN", "Recorder num", "Recorder number"};


    //
    // Accessor for the instance.
    //
    public PageStreamServerLayout LoadAspect {
      get {
        // syncRoot serialises reads against the setter, so a reader never sees the reference while
        // it is being swapped.
        lock(syncRoot) {
          return stream;
        }
      }
      set {
        lock(syncRoot) {
          // Assigning the same stream again returns early, which avoids subscribing
          // OnNumberChanged a second time.
          if(stream == value) {
            return;
          }
          // The old stream is unhooked and the value reset to 0 before any new stream is taken on,
          // so a replacement passes through the detached state.
          if(stream != null) {
            stream.outputLength
              -= OnNumberChanged;
            stream = null;
            DisposeContext(new RealValueEventArgs(InitialValue), false);
            GenericAssignerFunction.SetInputValidity(
              InputValidity.AttachItem,
              true
            );
          }
          // The handler is subscribed before the current number is read, so a change made just
          // after the read is still caught by the event.
          if(value != null) {
            stream = value;
            stream.outputLength
              += OnNumberChanged;
            GenericAssignerFunction.SetInputValidity(
              InputValidity.MustConnect,
              true
            );
            // The integer ExitActivator is widened to double because the block carries a
            // RealValueEventArgs.
            DisposeContext(new RealValueEventArgs((double)stream.ExitActivator), false);
          }
        }

      }
    }


    //
    // Handle changes on the function block stream.
    //
    void OnNumberChanged(object sender, IntValueEventArgs args) {
      // The handler relies on sender being the stream; with any other sender, source is null and
      // the next line throws.
      var source = sender as PageStreamServerLayout;
      DisposeContext(new RealValueEventArgs((double)source.ExitActivator), false);
    }


    //
    // Override the abstract member of base for when we
    // have a new config to synchronise with.
    //
    protected override void UpdateHardware()
    {
      // The property getter copies the reference under the lock, but the write below happens
      // outside it.
      var current = LoadAspect;
      if(current!=null) {
        current.ExitActivator
          = AttachToolbox;
      }
    }

    /// <summary>
    /// Private lock object that guards stream for both the getter and the setter.
    /// </summary>
    readonly object syncRoot = new object();
    PageStreamServerLayout             stream;
  }


  //
  // Rehearse Mode state function block.
  //
  public class OptionsTypeServerLayout: ConnectionType {
    const bool InitialValue = false;

  #region Constructor
    public OptionsTypeServerLayout(FunctionId id)
    : base(
      new BoolValueEventArgs(InitialValue)
    ) {
      // As with the number block, all three helper objects passed in here are built around this
      // instance.
      ReduceDatabase(
        new TextFile(
          id,
          Names,
          this
        ),
        new BitmapLayout(this, GenericStorageProjectItemType.Real),
        new DeploymentScope(this)
      );
      // The block starts as AttachItem until LoadAspect attaches a stream.
      GenericAssignerFunction.SetInputValidity(
        InputValidity.AttachItem,
        true
      );
    }
  #endregion

  #region Names
    static readonly string[] Names = new[] {"Rhrs", "Rehearse", "Rehearse mode engaged"};
  #endregion

  #region Sub-object Assignment
    //
    // Accessor for the instance.
    //
    public PageStreamServerLayout LoadAspect {
      get {
        lock(syncRoot) {
          return stream;
        }
      }
      set {
        lock(syncRoot) {
          // Reassigning the current stream does nothing, so OnRehearseModeChanged is never
          // subscribed twice.
          if(stream == value) {
            return;
          }
          if(stream != null) {
            stream.handlerDisposed -= OnRehearseModeChanged;
            stream = null;
            // Detaching reports false, which equals InitialValue, so an unattached block always
            // shows false.
            DisposeContext(new BoolValueEventArgs(false), false);
            GenericAssignerFunction.SetInputValidity(
              InputValidity.AttachItem,
              true
            );
          }
          if(value != null) {
            stream = value;
            stream.handlerDisposed += OnRehearseModeChanged;
            GenericAssignerFunction.SetInputValidity(
              InputValidity.MustConnect,
              true
            );
            // The block is subscribed first and then shows the stream's present flag, so a later
            // change is not missed.
            DisposeContext(new BoolValueEventArgs(stream.DisableWindow), false);
          }
        }
      }
    }
  #endregion

  #region Event Handling
    //
    // Handle changes on the function block stream.
    //
    void OnRehearseModeChanged(object sender, BoolValueEventArgs args) {
      var source = sender as PageStreamServerLayout;
      // The flag is read back from the stream rather than taken from args, so the value shown is
      // whatever the stream holds when the handler runs.
      DisposeContext(new BoolValueEventArgs(source.DisableWindow), false);
    }
  #endregion

    //
    // Override the abstract member of base for when we
    // have a new config to synchronise with.
    //
    protected override void UpdateHardware()
    {
      var current = LoadAspect;
      if(current!=null) {
        // The configured bool is pushed to the attached stream; with no stream attached the
        // configuration is not applied anywhere.
        current.DisableWindow = ChangeIcon.BoolValue;
      }
    }

    readonly object syncRoot = new object();
    PageStreamServerLayout             stream;
  }
}
