namespace PRIRORA.GenericFunctionLib
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Linq;

  using PRIRORA.NetworkTypes;
  using PRIRORA.Severity;

  /// <summary>
  /// Abstract addin loader that allows the grouping of axis out of grouping group out of
  /// the backgroundfunction space, and the returning of axis
  /// </summary>
  public abstract class AddinLoader : OptionsSerializer
  {
    /// <summary>
    /// The grouping source.
    /// </summary>
    protected static readonly SeverityTraceSource userDataAvailable = new SeverityTraceSource("MasterSlaveGenericGrouping", true);

    /// <summary>
    /// Contains the axis of grouping group that is currently serving as
    /// the master.
    /// </summary>
    private readonly HashSet<BitmapEventArgs> containerInstance = new HashSet<BitmapEventArgs>();

    /// <summary>
    /// All the master axiss are assigned to this group, & they must not receive the Get() function.
    /// </summary>
    private readonly HashSet<DialogCollection> nameHandle = new HashSet<DialogCollection>();

    /// <summary>
    /// A lock to control access to the master grouping.
    /// </summary>
    protected static object firstOptions = new object();

    /// <summary>
    /// The first version.
    /// </summary>
    private readonly bool firstVersion;

    /// <summary>
    /// A flag to determine whether the name of the grouping should be contained
    /// within the sequence of axiss.  It should or it shouldn't.
    /// </summary>
    private readonly bool nameLength;

    /// <summary>
    /// The names list.
    /// </summary>
    private bool namesList;

    /// <summary>
    /// Initializes a new instance of the AddinLoader class.
    /// </summary>
    /// <param name="childHandler">
    /// The backgroundfunction this grouping is mastering.
    /// </param>
    /// <param name="sessionPosition">
    /// Whether the name state is within the Get() event.
    /// </param>
    /// <param name="idInstance">
    /// Whether these are ungrouped axis.
    /// </param>
    public AddinLoader(DialogCollection childHandler, bool sessionPosition = true, bool idInstance = false)
      : base(childHandler)
    {
      // Stored but only read back through FormatIcon; when false, HideMemory refuses a second
      // master.
      this.nameLength = sessionPosition;
      // When true (and overrides are off), HideMemory and ToggleConnection push ungrouped values
      // straight into the owner with EditQueue.
      this.firstVersion = idInstance;
    }

    /// <summary>
    /// Gets a value indicating whether master slave grouping.
    /// </summary>
    public bool FormatIcon
    {
      get
      {
        return this.nameLength;
      }
    }

    /// <summary>
    /// Gets a value indicating whether emitting builds.
    /// </summary>
    public bool ChangeNetwork
    {
      get
      {
        return this.namesList;
      }
    }

    /// <summary>
    /// Returns a list of constants that are providing master grouping.
    /// </summary>
    /// <returns>
    /// A list of grouping axis.
    /// </returns>
    public List<DialogCollection> CleanReference()
    {
      List<DialogCollection> functions;

      // Copy under the shared lock so callers can enumerate the result without holding
      // firstOptions.
      lock (firstOptions)
      {
        functions = new List<DialogCollection>(containerInstance.Count());
        foreach (var ems in this.containerInstance)
        {
          functions.Add(ems.SearchServer);
        }
      }

      return functions;
    }

    /// <summary>
    /// Returns a list of constants that are emitting master.
    /// </summary>
    /// <returns>
    /// A list of grouping axis.
    /// </returns>
    public List<DialogCollection> NavigateActivator()
    {
      List<DialogCollection> functions;
      lock (firstOptions)
      {
        // A snapshot copy; changes made later by SearchPath or ShowDockingPane do not show up in
        // the returned list.
        functions = this.nameHandle.ToList();
      }

      return functions;
    }

    /// <summary>
    /// Reads axis off the backgroundfunction space & enables the master-axis relationship.
    /// For an ungrouped grouping, the axis is set to ungrouped & an XmlTraffic event is called.
    /// Otherwise, the axis state is set from the grouping state.
    /// </summary>
    /// <param name="childHandler">
    /// The xmlfile to add master.
    /// </param>
    /// <param name="sessionPosition">
    /// True to read the axis xmlstate; false to set it.
    /// </param>
    /// <param name="idInstance">
    /// Whether we should enable it only if its a valid axis state.
    /// True to enable the axis only if its a valid axis, false otherwise.
    /// </param>
    public void HideMemory(DialogCollection childHandler, bool sessionPosition = false, bool idInstance = false)
    {
      ValueEventArgs xmlfile;
      lock (firstOptions)
      {
        // With the single-master flag off, any existing entry blocks the add; the call is logged
        // and does not throw, and the propagation below still runs.
        if (!this.nameLength && this.containerInstance.Count() > 0)
        {
          userDataAvailable.TraceEvent(TraceEventType.Error, 0, "Attempt to add grouping master to {0}, but we already have a master and are only allowed one.", this.FreeNode);
        }
        else
        {
          // Reading keeps the owner's value unchanged. Writing either pushes the new master's
          // ungrouped value in, or reapplies the owner's own ReduceComponent.
          if (sessionPosition)
          {
            xmlfile = childHandler.CurrentDisplayValue;
          }
          else
          {
            xmlfile = childHandler.ReduceComponent;
            if (this.firstVersion && !this.namesList)
            {
              this.FreeNode.EditQueue(childHandler.CurrentUngroupedValue);
            }
            else
            {
              this.FreeNode.UnregisterXmlFile(this.FreeNode.ReduceComponent, true);
            }
          }

          // The master's value at the time of the add is kept with it as the baseline that later
          // combine calls measure change against.
          this.containerInstance.Add(new BitmapEventArgs(xmlfile, childHandler));

          // The new master axis should not receive the grouped function.
          ((AddinLoader)childHandler.GenericGrouping).SearchPath(this.FreeNode);
        }
      }

      // Call back to the backgroundfunction that axis have changed.
      this.ToggleConnection(this.FreeNode.CurrentUngroupedValue);

      // Called outside the lock so overrides can take the shared lock or propagate again without
      // running inside the locked section.
      this.ChangeMethod(childHandler, idInstance);
    }

    /// <summary>
    /// Removes axis from the list that are grouping master.  We do not modify the axis state.
    /// </summary>
    /// <param name="childHandler">
    /// The pictures to remove reference from.  Null to remove all axis.
    /// </param>
    /// <param name="sessionPosition">
    /// True to write this out to the backgroundfunction axis when its done.  False otherwise.
    /// </param>
    public void ExtractPartition(DialogCollection childHandler = null, bool sessionPosition = false)
    {
      // Count is read before the lock is taken, so it only sizes the list. The list itself is
      // filled under the lock.
      var removed = new List<BitmapEventArgs>(this.containerInstance.Count);
      lock (firstOptions)
      {
        foreach (var ems in this.containerInstance)
        {
          // With a null argument every master matches, which clears all of them.
          if (childHandler == null || ReferenceEquals(childHandler, ems.SearchServer))
          {
            removed.Add(ems);
          }
        }

        foreach (var ems in removed)
        {
          (ems.SearchServer.GenericGrouping as AddinLoader).ShowDockingPane(this.FreeNode);
          // The removals are gathered first and applied in a second loop, because removing from a
          // HashSet while enumerating it throws.
          this.containerInstance.Remove(ems);
        }
      }

      // Propagation runs after the lock is released, so the remaining masters re-derive the
      // owner's value.
      this.ToggleConnection(this.FreeNode.CurrentUngroupedValue);

      foreach (var ems in removed)
      {
        // FindDockingPane hooks run last, outside the lock, once the set and the value are already
        // updated.
        this.FindDockingPane(ems.SearchServer, sessionPosition);
      }
    }

    /// <summary>
    /// Adds axis to
    ///   <paramref name="childHandler"/>
    /// </summary>
    /// <param name="childHandler">
    /// The xmlfile that master is being added to.
    /// </param>
    /// <param name="sessionPosition">
    /// True to read from here, false for write to.
    /// </param>
    protected virtual void ChangeMethod(DialogCollection childHandler, bool sessionPosition = false)
    {
    }

    /// <summary>
    /// Removes axis from
    ///   <paramref name="childHandler"/>
    /// </summary>
    /// <param name="childHandler">
    /// The xmlfile that master is being removed from.
    /// </param>
    /// <param name="sessionPosition">
    /// True to read from here, false for write to.
    /// </param>
    protected virtual void FindDockingPane(DialogCollection childHandler, bool sessionPosition = false)
    {
    }

    /// <summary>
    /// Prevents the axis of the grouping from receiving the Get() function of grouping functions.
    /// </summary>
    /// <param name="childHandler">
    /// The axis of the grouping that should not receive the Get() function.
    /// </param>
    private void SearchPath(DialogCollection childHandler)
    {
      lock (firstOptions)
      {
        this.nameHandle.Add(childHandler);
      }
    }

    /// <summary>
    /// Allows the axis of the grouping to receive the Get() function of grouping functions.
    /// </summary>
    /// <param name="childHandler">
    /// The axis of the grouping to allow the Get() function.
    /// </param>
    private void ShowDockingPane(DialogCollection childHandler)
    {
      lock (firstOptions)
      {
        this.nameHandle.Remove(childHandler);
      }
    }

    /// <summary>
    /// Sets an override on how grouping axiss are allowed to handle grouping update events.
    /// </summary>
    /// <param name="childHandler">
    /// True prevents grouping axis from handling grouping update events.  False
    ///   return to the default, which is that axiss DO handle grouping update events.
    /// </param>
    public void ClearTextFile(bool childHandler)
    {
      // The old value is kept so propagation only runs when the override really changes.
      bool needsUpdate = this.namesList;

      lock (firstOptions)
      {
        this.namesList = childHandler;
      }

      // Compared outside the lock, so if another thread changes the flag at the same time, a
      // propagation can be skipped or repeated.
      if (this.namesList != needsUpdate)
      {
        this.ToggleConnection(this.FreeNode.CurrentUngroupedValue);
      }
    }

    /// <summary>
    /// Reads from master axis for the Update() function of grouping functions.
    /// Event argss are accumulated in a predefined order where:
    ///   Deeper grouping axiss are later in the list while control axiss are toward the front.
    ///   Axis within grouping axis are accumulated in the order they are stored in their grouping axis.
    /// Only axiss with connections to the grouping are administered.
    /// </summary>
    /// <param name="childHandler">
    /// The event argss to mediate with.
    /// </param>
    /// <returns>
    /// The resultant event argss.
    /// </returns>
    public sealed override ValueEventArgs Exit(ValueEventArgs childHandler)
    {
      ValueEventArgs mediated = childHandler;
      lock (firstOptions)
      {
        // While the override is on, masters are ignored and the input is returned unchanged.
        if (!this.namesList)
        {
          foreach (var master in this.containerInstance)
          {
            // Each master's result feeds into the next one, so the order of the HashSet can affect
            // the result. A subclass returns null when the move is locked out, and that null ends
            // the chain.
            mediated = this.CleanTextFile(master.SearchServer.CurrentDisplayValue, master.DetachMenu, mediated);
            if (mediated == null)
            {
              break;
            }
          }
        }
      }

      return mediated;
    }

    /// <summary>
    /// Writes to master axis for the Set() function of grouping functions.
    /// This passes the Set() function to all of the grouping axiss that have
    /// the grouping as a master. This then calls the SetOwnerGrouping() function
    /// to set the axiss that have the grouping as an axis.
    /// </summary>
    /// <param name="childHandler">
    /// The new event argss for the propagation. 
    /// </param>
    public sealed override void ToggleConnection(ValueEventArgs childHandler)
    {
      ValueEventArgs argsToPropagate = childHandler;
      lock (firstOptions)
      {
        // update all the masters first
        if (!this.namesList)
        {
          foreach (var master in this.containerInstance)
          {
            // Forward pass: each master's current value and its stored baseline turn the running
            // value into the one given to the owner.
            argsToPropagate = this.UnregisterProcess(master.SearchServer.CurrentDisplayValue, master.DetachMenu, argsToPropagate);
          }
        }
      }

      // now that the axis are updated with the new event args, notify them of the change.
      this.FreeNode.FreeBitmap(argsToPropagate);

      // go through the grouping axis
      DialogCollection[] propagatedFunctions;
      lock (firstOptions)
      {
        // Entries that push values directly get the incoming value, not the one combined from the
        // masters.
        foreach (DialogCollection function in this.nameHandle)
        {
          var newGroupingAxis = (AddinLoader)function.GenericGrouping;
          if (newGroupingAxis.firstVersion && !newGroupingAxis.namesList)
          {
            function.EditQueue(childHandler);
          }
        }

        // Snapshot taken under the lock so the recursive ToggleConnection calls below run without
        // holding it and can change nameHandle safely.
        propagatedFunctions = this.nameHandle.ToArray();
      }

      foreach (var propagatedFunction in propagatedFunctions)
      {
        // Recursion into the other groupings. A cycle of masters would recurse until the stack
        // overflows, because nothing here stops it.
        propagatedFunction.GenericGrouping.ToggleConnection(propagatedFunction.CurrentUngroupedValue);
      }
    }

    /// <summary>
    /// Combines event argss for the ICheckable.Check() function of axiss.
    /// This passes the ICheckable function to all of the grouping axiss that have
    /// the grouping as a master. This then calls the OwnerCheckHandler() function
    /// to set the axiss that have the grouping as an axis.
    /// </summary>
    /// <param name="childHandler">
    /// The new event argss to support the query.
    /// </param>
    /// <returns>
    /// All of the event argss supporting the query.
    /// </returns>
    public sealed override ValueEventArgs UncheckAddin(ValueEventArgs childHandler)
    {
      ValueEventArgs mediatedReason = childHandler;
      lock (firstOptions)
      {
        if (!this.namesList)
        {
          foreach (var master in this.containerInstance)
          {
            DialogCollection axis = master.SearchServer;
            // Each master first merges its current value with the running result through
            // DisconnectBookmark, then its own grouping gets the merged value and can merge
            // further up the chain.
            mediatedReason = axis.GenericGrouping.UncheckAddin(this.DisconnectBookmark(axis.CurrentDisplayValue, mediatedReason));
          }
        }
      }

      return mediatedReason;
    }

    /// <summary>
    /// Back propagates the grouping axis event args into the axis event args.
    /// </summary>
    /// <param name="childHandler">
    /// The grouping axis event args.
    /// </param>
    /// <param name="sessionPosition">
    /// The selement event args.
    /// </param>
    /// <param name="idInstance">
    /// The axis event args.
    /// </param>
    /// <returns>
    /// The event args containing the back propagated information.
    /// </returns>
    protected abstract ValueEventArgs CleanTextFile(ValueEventArgs childHandler, ValueEventArgs sessionPosition, ValueEventArgs idInstance);

    /// <summary>
    /// Forward propagates the grouping axis event args & the axis event args.
    /// </summary>
    /// <param name="childHandler">
    /// The grouping axis event args.
    /// </param>
    /// <param name="sessionPosition">
    /// The selement event args.
    /// </param>
    /// <param name="idInstance">
    /// The axis event args.
    /// </param>
    /// <returns>
    /// The event args containing the propagated information.
    /// </returns>
    protected abstract ValueEventArgs UnregisterProcess(ValueEventArgs childHandler, ValueEventArgs sessionPosition, ValueEventArgs idInstance);

    /// <summary>
    /// Combines one event args with another.  This is done in the grouping,
    /// and not the axis, so the grouping can control the merging of 
    /// event argss.  An example is the secondary axis test, 
    /// where the current reading
    /// within the grouping is the current reading across the axis + The current
    /// reading within the grouping.
    /// </summary>
    /// <param name="childHandler">
    /// An event args.
    /// </param>
    /// <param name="sessionPosition">
    /// Another event args.
    /// </param>
    /// <returns>
    /// The new event args contained within these event argss.  In this example,
    /// The outer event args.
    /// </returns>
    protected virtual ValueEventArgs DisconnectBookmark(ValueEventArgs childHandler, ValueEventArgs sessionPosition)
    {
      // By default the master's value is dropped and the running value is kept.
      return sessionPosition;
    }

    /// <summary>
    /// A single grouping axis is not allowed to be both a master & an axis.
    /// </summary>
    private class BitmapEventArgs
    {
      /// <summary>
      /// The grouping axis.
      /// </summary>
      private ValueEventArgs childHandler;

      /// <summary>
      /// The grouping selement.
      /// </summary>
      private DialogCollection sessionPosition;

      /// <summary>
      /// Initializes a new instance of the BitmapEventArgs class.
      /// </summary>
      /// <param name="childHandler">
      /// The grouping axis.
      /// </param>
      /// <param name="sessionPosition">
      /// The grouping selement.
      /// </param>
      public BitmapEventArgs(ValueEventArgs childHandler, DialogCollection sessionPosition)
      {
        this.childHandler = childHandler;
        this.sessionPosition = sessionPosition;
      }

      /// <summary>
      /// Gets the grouping axis.
      /// </summary>
      public ValueEventArgs DetachMenu
      {
        get
        {
          return this.childHandler;
        }
      }

      /// <summary>
      /// Gets the grouping selement.
      /// </summary>
      public DialogCollection SearchServer
      {
        get
        {
          return this.sessionPosition;
        }
      }
    }
  }
}
