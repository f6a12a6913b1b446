/*
 * Forwards display, prepare and message calls for one control to a remote subscriber through the
 * connected assigner's service, identified by the function and control handles. It keeps the last
 * display and prepare results the service returned, which PublishClient and Show report. Send
 * records whether a press or touch is outstanding, so ProcessDisconnection can send a matching
 * release or touch-off. SetExpired replaces both handles with the ProxyControlExpired sentinel and
 * drops the subscriber and the cached results.
 */
#nullable disable

namespace PRIRORA.AssignerNetworked
{
  using System;
  using System.Diagnostics;

  using PRIRORA.AssignerLib;
  using PRIRORA.NetworkTypes;
  using PRIRORA.Severity;

  #region Classes

  /// <summary>
  /// This class represents an assigner control with functions that have
  /// been proxied by the core assigner. Proxying is currently set up so that
  /// each
  /// function occurs at the endpoint to which it is sent, and every control is assigned a function,
  /// whose id
  /// is only meaningful to the target endpoint.
  /// </summary>
  public class ProxyAssignerControl : AssignableControl
  {
    /// <summary>
    /// Sentinel written into both handles by SetExpired, so an expired control shows -2 in Show and
    /// ToString.
    /// </summary>
    public const int ProxyControlExpired = -2;

    #region Private data

    private static readonly SeverityTraceSource trace = new SeverityTraceSource("ProxyAssignerControl");

    private int functionHandle;
    private int controlHandle;
    private AssignerSubscriberInfo subscriber;

    /// <summary>
    /// Values the service handed back through ref. Each is null until the first assigned call and
    /// is cleared again by SetExpired.
    /// </summary>
    private ValueEventArgs lastDisplay;
    private PrepareEventArgs lastPrepare;

    /// <summary>
    /// Maintained only by Send and read only by ProcessDisconnection.
    /// </summary>
    private bool lastSendPressOrPrePress;
    private bool touched;

    #endregion

    #region Constructors and destructors

    public ProxyAssignerControl(string name, AssignerRegularity regularity, int regular, int index,
      int handle, int functionHandle, AssignerSubscriberInfo subscriber)
      : base(name, regularity, regular, index)
    {
      this.functionHandle = functionHandle;
      this.subscriber = subscriber;
      this.controlHandle = handle;
    }

    #endregion

    #region Public properties

    public int ControlHandle
    {
      get => this.controlHandle;
    }

    public int FunctionHandle
    {
      get => this.functionHandle;
    }

    #endregion

    #region Public methods

    public void SetExpired()
    {
      this.functionHandle = ProxyControlExpired;
      this.controlHandle = ProxyControlExpired;
      this.subscriber = null;

      this.lastDisplay = null;
      this.lastPrepare = null;
    }

    /// <summary>
    /// The service may replace e through ref, so lastDisplay holds the returned value, not the
    /// argument as passed in.
    /// </summary>
    public override void Display(ValueEventArgs e)
    {
      if (this.FunctionAssigned)
      {
        ((ConnectedAssigner)Assigner.TheAssigner).Service.BatchSpecificReturnProxyDisplay(
          this.subscriber.ServiceSubscriberInfo, this.functionHandle, ref e);
        this.lastDisplay = e;
      }
      else
        trace.TraceEvent(TraceEventType.Error, 0, "Display: No function assigned!");
    }

    #endregion

    #region Methods providing timing support

    protected override void DoTimedDisplay(ValueEventArgs e) => this.Display(e);

    protected override void DoTimedPrepare(PrepareEventArgs e) => this.Prepare(e);

    /// <summary>
    /// True when either cached result is missing. For example, a control that has displayed but
    /// never prepared yields true, which is what the bad filter in the listing command selects.
    /// </summary>
    internal bool PublishClient() => (this.lastDisplay == null) || (this.lastPrepare == null);

    #endregion

    #region Event handlers

    /// <summary>
    /// Unlike AllDisplayMessage, this does nothing and traces nothing when no function is assigned.
    /// </summary>
    public override void DisplayMessage(MsgEventArgs m)
    {
      if (this.FunctionAssigned)
        ((ConnectedAssigner)Assigner.TheAssigner).Service.BackgroundSpecificReturnProxyDisplayMessage(
          this.subscriber.ServiceSubscriberInfo, this.functionHandle, m);
    }

    public override void AllDisplayMessage(MsgEventArgs m)
    {
      if (this.FunctionAssigned)
        ((ConnectedAssigner)Assigner.TheAssigner).Service.BackgroundSpecificReturnProxyAllDisplayMessage(
          this.subscriber.ServiceSubscriberInfo, this.functionHandle, m);
      else
        trace.TraceEvent(TraceEventType.Error, 0, "AllDisplayMessage: No function assigned!");
    }

    /// <summary>
    /// Unlike Display, the prepare call also carries the control handle. The returned value is
    /// cached in lastPrepare.
    /// </summary>
    public override void Prepare(PrepareEventArgs e)
    {
      if (this.FunctionAssigned)
      {
        ((ConnectedAssigner)Assigner.TheAssigner).Service.BatchSpecificReturnProxyPrepareAndControlHandle(
          this.subscriber.ServiceSubscriberInfo, this.functionHandle, this.controlHandle, ref e);
        this.lastPrepare = e;
      }
      else
        trace.TraceEvent(TraceEventType.Error, 0, "Prepare: No function assigned!");
    }
    #endregion

    #region Overridden methods

    public void DeassignFunction() => base.DeassignFunction();

    /// <summary>
    /// Balances any press or touch still outstanding with a release or touch-off stamped with the
    /// subscriber's surface id. These go through Send, which clears both flags, before the base
    /// disconnection runs.
    /// </summary>
    protected override void ProcessDisconnection()
    {
      if (this.lastSendPressOrPrePress)
      {
        trace.TraceEvent(TraceEventType.Information, 0,
          "ProcessDisconnection: Send release from proxy control {0}", this);
        this.Send(
          new SwitchValueEventArgs(
            SwitchEventType.Release,
            (short)this.subscriber.ServiceSubscriberInfo.SurfaceId));
      }

      if (this.touched)
      {
        trace.TraceEvent(TraceEventType.Information, 0,
          "ProcessDisconnection: Send touch off from proxy control {0}", this);
        this.Send(
          new TouchValueEventArgs(
            TouchEventType.TouchOff, (short)this.subscriber.ServiceSubscriberInfo.SurfaceId));
      }

      base.ProcessDisconnection();
    }

    public override void Send(ValueEventArgs e)
    {
      // Press or PrePress sets the flag, and any other switch value clears it; for example, Press
      // then Release leaves it false.
      if (e is SwitchValueEventArgs switchEvent)
      {
        this.lastSendPressOrPrePress =
          (switchEvent.SwitchValue == SwitchEventType.Press) ||
          (switchEvent.SwitchValue == SwitchEventType.PrePress);
        if (trace.Switch.ShouldTrace(TraceEventType.Information))
          Console.WriteLine("Send: Checking for press/prepress sets m_lastSendPressOrPrePress to {0} " +
            "for control {1}", this.lastSendPressOrPrePress, this);
      }
      else if (e is TouchValueEventArgs touchEvent)
      {
        // Only TouchOn sets touched, and every other touch value clears it. Events that are
        // neither switch nor touch leave both flags unchanged.
        this.touched = touchEvent.TouchValue == TouchEventType.TouchOn;
        if (trace.Switch.ShouldTrace(TraceEventType.Information))
          Console.WriteLine("Send: Checking for touch on/off sets m_touched to {0} for control {1}",
            this.touched, this);
      }

      base.Send(e);
    }

    public override void Show(string preamble)
    {
      base.Show(preamble);
      Console.WriteLine("{0}Function handle: {1}", preamble, this.functionHandle);
      Console.WriteLine("{0}Control handle: {1}", preamble, this.controlHandle);
      if (this.lastPrepare == null)
        Console.WriteLine("{0}Last returned prepare is NULL.", preamble);
      else
      {
        Console.WriteLine("{0}Last returned prepare data:", preamble);
        Console.WriteLine("{0}  {1}", preamble, this.lastPrepare);
      }

      if (this.lastDisplay == null)
        Console.WriteLine("{0}Last returned display is NULL.", preamble);
      else
      {
        Console.WriteLine("{0}Last returned display data:", preamble);
        Console.WriteLine("{0}  {1}", preamble, this.lastDisplay);
      }

      // After SetExpired the subscriber is null, so this line prints an empty value.
      Console.WriteLine("{0}Subscriber: {1}", preamble, this.subscriber);
    }

    /// <summary>
    /// A null subscriber, as after SetExpired, is shown as "Null subscriber!" instead of its
    /// diagnostic name.
    /// </summary>
    public override string ToString() => base.ToString() +
      " Subscriber:[" +
      (this.subscriber != null ? this.subscriber.ServiceSubscriberInfo.DiagName : "Null subscriber!")
      + "] FunHan: " + this.functionHandle + " ConHan: " + this.controlHandle;

    #endregion
  }

  #endregion
}
