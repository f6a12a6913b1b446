/*
 * Links components into master and slave groups. Each instance records the masters its component
 * follows and the slaves that follow it, and keeps both sides in step when a master is attached or
 * removed. ExtractTextFile and SelectIcon fold a value through every master via the abstract
 * ClearPlugin and QuoteStub. SelectIcon then writes the result to its own component and cascades
 * into every slave, while ShowDatabase climbs upward through the masters' own groupings. State on
 * every instance is guarded by one static lock.
 */
using System.Collections.Generic;
using System.Linq;

using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.GenericFunctionLib
{
  /// <summary>
  /// Base class for master-slave grouping plugins. 
  /// </summary>
  public abstract class PluginLayout : ConfigStream
  {
    #region Protected Attributes

    /// <summary>
    /// Record up our master ( if any ). Is initialized upon member initiation
    /// </summary>
    private readonly HashSet<MasterEntry> masters = new HashSet<MasterEntry>();

    /// <summary>
    /// Components whose groupings list this one as a master. The set is kept in step by the
    /// AddSlave and RemoveSlave calls that ClearStore and DeployBuilder make on the master's side.
    /// </summary>
    private readonly HashSet<ComponentContext> slaves = new HashSet<ComponentContext>();

    private readonly bool followMaster;
    private readonly bool allowMultipleMasters;

    private bool groupingSuspended;

    protected static readonly SeverityTraceSource uriHandle = new SeverityTraceSource(@"MasterSlaveGenericGrouping", true);

    /// <summary>
    /// One lock shared by every instance. A thread that already holds it can still enter another
    /// instance's AddSlave or RemoveSlave, because Monitor locks are reentrant for the owning
    /// thread.
    /// </summary>
    protected static object cancelList = new object();

    #endregion Protected Attributes

    #region Constructors

    /// <summary>
    /// By default several masters are allowed and slaves do not follow their master's value.
    /// </summary>
    public PluginLayout(ComponentContext queryID, bool activeFont = true, bool sessionCache = false)
      : base(queryID)
    {
      allowMultipleMasters = activeFont;
      followMaster = sessionCache;
    }

    #endregion Constructors

    #region Optimized public properties
    public bool ReduceAssembly
    {
      get { return allowMultipleMasters; }
    }

    public bool TestDockingPane
    {
      get { return groupingSuspended; }
    }
    #endregion Optimized public properties

    /// <summary>
    /// Returns a new list of master components, copied under the lock so the caller can enumerate
    /// it freely. A master attached twice appears twice, because each attachment adds a new
    /// MasterEntry and those compare by reference.
    /// </summary>
    public List<ComponentContext> UnregisterOutline()
    {
      List<ComponentContext> serversGroupedWith;
      {
        lock (cancelList)
        {
          serversGroupedWith = new List<ComponentContext>(masters.Count());
          foreach (MasterEntry gm in masters)
          {
            serversGroupedWith.Add(gm.MasterServer);
          }
        }
      }
      return serversGroupedWith;
    }
    public List<ComponentContext> NavigateSolution()
    {
      List<ComponentContext> slaveServers;
      lock (cancelList)
      {
        slaveServers = slaves.ToList();
      }
      return slaveServers;
    }

    /// <summary>
    /// Attaches queryID as a master. With activeFont true, the master's current display value is
    /// recorded. Otherwise its OpenPackage value is recorded, and this component either adopts the
    /// master's ungrouped value (when following and not suspended) or reloads its own OpenPackage.
    /// The master's grouping must be a PluginLayout, or the cast throws. Recalculation and the
    /// ReplaceToolbar hook run after the lock is released.
    /// </summary>
    public void ClearStore(ComponentContext queryID, bool activeFont = false, bool sessionCache = false)
    {
      ValueEventArgs currVal;
      {
        lock (cancelList)
        {
          // A second master is rejected with only a trace; the caller gets no exception and the
          // notifications after the lock are skipped.
          if (allowMultipleMasters == false && masters.Count() > 0)
          {
            uriHandle.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                                 @"Attempt to add grouping master to {0}, but we already have a master and are only allowed one.", CheckForm);
            return;
          }
          else
          {
            if (activeFont)
            {
              currVal = queryID.CurrentDisplayValue;
            }
            else
            {
              currVal = queryID.OpenPackage;
              if (followMaster && !groupingSuspended)
              {
                CheckForm.DisconnectToolbar(queryID.CurrentUngroupedValue);
              }
              else
              {
                CheckForm.LoadPage(CheckForm.OpenPackage, true);
              }
            }


            // Both sides of the link are registered inside the same lock, so no reader sees this
            // master without the matching slave entry.
            masters.Add(new MasterEntry(currVal, queryID));

            ((PluginLayout)queryID.GenericGrouping).AddSlave(CheckForm);
          }
        }
      }
      SelectIcon(CheckForm.CurrentUngroupedValue);
      ReplaceToolbar(queryID, sessionCache);
    }

    /// <summary>
    /// Detaches the master that equals queryID under ==, or every master when queryID is null.
    /// Matches are gathered first and removed in a second loop, because a HashSet cannot change
    /// while it is being enumerated. Afterwards the value is recalculated and SortVector runs once
    /// per removed entry, outside the lock.
    /// </summary>
    public void DeployBuilder(ComponentContext queryID = null, bool activeFont = false)
    {
      List<MasterEntry> masteringEvents = new List<MasterEntry>(masters.Count);
      {
        lock (cancelList)
        {
          // populate the to-be-removed collection and remove it from the actual collection
          foreach (MasterEntry ge in masters)
          {
            if (queryID == null || queryID == ge.MasterServer)
            {
              masteringEvents.Add(ge);
            }
          }
          foreach (MasterEntry me in masteringEvents)
          {
            (me.MasterServer.GenericGrouping as PluginLayout).RemoveSlave(CheckForm);
            masters.Remove(me);
          }
        }//lock

        // Call the managers we were removed

      }
      SelectIcon(CheckForm.CurrentUngroupedValue);
      foreach (MasterEntry me in masteringEvents)
      {
        SortVector(me.MasterServer, activeFont);
      }
    }

    /// <summary>
    /// Hook called after a master has been attached and values recalculated; it does nothing unless
    /// overridden.
    /// </summary>
    protected virtual void ReplaceToolbar(ComponentContext queryID, bool activeFont = false)
    {
    }


    /// <summary>
    /// Hook called once for each removed master entry, after recalculation.
    /// </summary>
    protected virtual void SortVector(ComponentContext queryID, bool activeFont = false)
    {
    }

    private void AddSlave(ComponentContext queryID)
    {
      {
        lock (cancelList)
        {
          slaves.Add(queryID);
        }
      }
    }

    private void RemoveSlave(ComponentContext queryID)
    {
      {
        lock (cancelList)
        {
          slaves.Remove(queryID);
        }
      }
    }

    /// <summary>
    /// Sets or clears suspension. Values are recalculated only when the state actually flips, so
    /// setting the same state twice does no work.
    /// </summary>
    public void CleanStub(bool queryID)
    {
      bool oldVal = groupingSuspended;
      {
        lock (cancelList)
        {
          groupingSuspended = queryID;
        }
      }
      if (groupingSuspended != oldVal)
      {
        SelectIcon(CheckForm.CurrentUngroupedValue);
      }
    }

    /// <summary>
    /// Folds the value through ClearPlugin once per master, with each step's output feeding the
    /// next. With no masters, or while suspended, the input comes back unchanged. HashSet order is
    /// unspecified, so with several masters the fold order is not fixed.
    /// </summary>
    sealed public override ValueEventArgs ExtractTextFile(ValueEventArgs queryID)
    {
      ValueEventArgs convVal = queryID;

      {
        lock (cancelList)
        {
          if (groupingSuspended == false)
          {
            foreach (MasterEntry ge in masters)
            {
              convVal = ClearPlugin(ge.MasterServer.CurrentDisplayValue, ge.MasterValue, convVal);
            }
          }
        }
      }
      return convVal;
    }

    /// <summary>
    /// Computes this component's value and pushes it down the tree. For example, with one master,
    /// QuoteStub turns the ungrouped input into the value that DetachAssembly writes. Each
    /// following, unsuspended slave is then given the raw input, and every slave recalculates
    /// recursively.
    /// </summary>
    public sealed override void SelectIcon(ValueEventArgs queryID)
    {
      ValueEventArgs convVal = queryID;

      {
        lock (cancelList)
        {
          if (groupingSuspended == false)
          {
            foreach (MasterEntry mm in masters)
            {
              convVal = QuoteStub(mm.MasterServer.CurrentDisplayValue, mm.MasterValue, convVal);
            }
          }
        }
      }

      CheckForm.DetachAssembly(convVal);

      ComponentContext[] sgArray;
      {
        lock (cancelList)
        {
          foreach (ComponentContext genericSlave in slaves)
          {
            PluginLayout gs = (PluginLayout)genericSlave.GenericGrouping;
            if (gs.followMaster && !gs.groupingSuspended)
            {
              genericSlave.DisconnectToolbar(queryID);
            }
          }
          // The slaves are copied into an array so that the recursive calls below run outside the
          // lock and are not affected by changes to the set.
          sgArray = slaves.ToArray();
        }
      }
      foreach (ComponentContext genericSlave in sgArray)
      {
        genericSlave.GenericGrouping.SelectIcon(genericSlave.CurrentUngroupedValue);
      }
    }

    /// <summary>
    /// Passes the value up the hierarchy. For each master, this instance's QuoteDeployment converts
    /// the value, then the master's own grouping repeats the step for its masters. The result
    /// becomes the input for the next master.
    /// </summary>
    public sealed override ValueEventArgs ShowDatabase(ValueEventArgs queryID)
    {
      ValueEventArgs currUV = queryID;
      {
        lock (cancelList)
        {
          if (groupingSuspended == false)
          {
            foreach (MasterEntry mm in masters)
            {
              ComponentContext gen = mm.MasterServer;
              currUV = gen.GenericGrouping.ShowDatabase(QuoteDeployment(gen.CurrentDisplayValue, currUV));
            }
          }
        }
      }
      return currUV;
    }

    #region Abstract members

    protected abstract ValueEventArgs ClearPlugin(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawVal);

    protected abstract ValueEventArgs QuoteStub(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, ValueEventArgs currentConverted);

    #endregion Abstract members

    /// <summary>
    /// Default conversion used by ShowDatabase; it returns the converted value unchanged.
    /// </summary>
    protected virtual ValueEventArgs QuoteDeployment(ValueEventArgs currentDisplayValue, ValueEventArgs currentConvertedValue)
    {
      return currentConvertedValue;
    }

    /// <summary>
    /// Pairs a master component with the value recorded when it was attached. It has no equality
    /// override, so every instance is distinct in the set.
    /// </summary>
    private class MasterEntry
    {
      public MasterEntry(ValueEventArgs master, ComponentContext masterServer)
      {
        this.MasterValue = master;
        this.MasterServer = masterServer;
      }
      public ValueEventArgs MasterValue { get; private set; }
      public ComponentContext MasterServer { get; private set; }
    }
  }
}
