using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;


namespace PRIRORA.AssignerGroups
{
  public class PartitionEventArgs
  {
    /// <summary>
    /// Trace output from every instance goes to one shared source named "FunctionGroup".
    /// </summary>
    private static readonly SeverityTraceSource ms_traceSource = new SeverityTraceSource(@"FunctionGroup", true);

    private readonly List<NetworkFunctionId> m_lstFunc = new List<NetworkFunctionId>();
    /// <summary>
    /// Holds subgroups in the order they were added until the first read of m_subgroups. After that
    /// it is set to null, and the null is what blocks further additions.
    /// </summary>
    private List<WindowSite> m_unprocessedSubgroups = new List<WindowSite>();
    private readonly List<ServerLayout> m_lnkGrpCtrl = new List<ServerLayout>();
    /// <summary>
    /// Stays null until DeployWindow resolves the pending subgroups. A slot may hold null when a
    /// lookup failed or null was swapped in.
    /// </summary>
    private PartitionEventArgs[] m_subgroups;
    /// <summary>
    /// Maps a swap point name to its index in the subgroup list. It is created only when the first
    /// named subgroup is added.
    /// </summary>
    private Dictionary<string, int> m_strPathToPos;


    /// <summary>
    /// Constructs a new <see cref="PartitionEventArgs"/> instance with the specified name, regularity, regular and index.
    /// </summary>
    /// <param name="name">The name for the new <see cref="PartitionEventArgs"/> instance.</param>
    /// <param name="regularity">The <see cref="AssignerRegularity"/> to associate with the new <see cref="PartitionEventArgs"/> instance.</param>
    /// <param name="regular">The regular to associate with the new <see cref="PartitionEventArgs"/> instance.</param>
    /// <param name="index">The index to associate with the new <see cref="PartitionEventArgs"/> instance.</param>
    public PartitionEventArgs(string name, AssignerRegularity regularity, int regular, int index) : this(new FunctionGroupId(name, regularity, regular, index))
    {
    }


    /// <summary>
    /// Constructs a new <see cref="PartitionEventArgs"/> instance with the specified id.
    /// </summary>
    /// <param name="id">The <see cref="FunctionGroupId"/> to use for the new <see cref="PartitionEventArgs"/> instance.</param>
    public PartitionEventArgs(FunctionGroupId id)
    {
      FreeLine = id;
      // Registers the instance with GroupSite while the constructor runs, so the group can be
      // reached there before any function or subgroup is added.
      Singleton<GroupSite>.Instance.PrintBookmark(this);
    }


    /// <summary>
    /// Gets the <see cref="FunctionGroupId"/> for this <see cref="PartitionEventArgs"/> instance.
    /// </summary>
    public FunctionGroupId FreeLine { get; }

    /// <summary>
    /// Gets the number of <see cref="Function"/>(s) currently contained within this <see cref="PartitionEventArgs"/>
    /// </summary>
    public int ReplaceDisk => m_lstFunc.Count;

    /// <summary>
    /// Gets the number of <see cref="PartitionEventArgs"/>(s) currently contained within this <see cref="PartitionEventArgs"/>
    /// </summary>
    public int InsertEditor
    {
      get
      {
        // Takes the shared lock so the count can't be read while DeployWindow is replacing the
        // pending list with the resolved array.
        lock (GroupSite.handlerDisposed)
        {
          // Before resolution this is the pending count, after it the array length. Both give the
          // same number because resolution keeps every slot, including null ones.
          return m_subgroups == null ? m_unprocessedSubgroups.Count : m_subgroups.Length;
        }
      }
    }




    /// <summary>
    /// Adds the specified <see cref="AssignerRegularity"/>, regular and index into the collection.
    /// </summary>
    /// <param name="name">The name of the <see cref="Function"/> to add.</param>
    /// <param name="regularity">The <see cref="AssignerRegularity"/> of the <see cref="Function"/> to add.</param>
    /// <param name="regular">The regular of the <see cref="Function"/> to add.</param>
    /// <param name="index">The index of the <see cref="Function"/> to add.</param>
    /// <param name="location">The <see cref="AssignerFunctionLocation"/> of the <see cref="Function"/> to add.</param>
    /// <returns>This <see cref="PartitionEventArgs"/> instance.</returns>
    public PartitionEventArgs NavigateStream(string name, AssignerRegularity? regularity = null, int? regular = null, int? index = null, AssignerFunctionLocation location = AssignerFunctionLocation.Cpu)
    {
      // Any of regularity, regular or index left null is taken from this group's own id. For
      // example, with only a name given, the function gets the group's regularity, regular and
      // index.
      NavigateStream(new NetworkFunctionId(name, regularity ?? FreeLine.Regularity, regular ?? FreeLine.Regular, index ?? FreeLine.Index, location));
      return this;
    }

    /// <summary>
    /// Adds a <see cref="NetworkFunctionId"/> to the <see cref="PartitionEventArgs"/>.
    /// </summary>
    /// <param name="id">Id of the <see cref="Function"/> to add.</param>
    /// <returns>This <see cref="PartitionEventArgs"/> instance.</returns>
    public PartitionEventArgs NavigateStream(NetworkFunctionId id)
    {

      lock (GroupSite.handlerDisposed)
      {
        // After the group is attached to a control group, its function list is frozen. Adding a
        // function would make the list stop matching the control count checked in FreeNode.
        if (m_lnkGrpCtrl.Any())
        {
          ms_traceSource.TraceEvent(TraceEventType.Error, 0, "Cannot add {0} to group {1} as group already assigned", id, FreeLine);
          return this;
        }
        // Functions are stored in insertion order, and that order is what pairs each function with
        // a control in FreeNode.
        m_lstFunc.Add(NetworkFunctionId.Intern(id));
      }
      return this;
    }

    /// <summary>
    /// Adds a <see cref="FunctionId"/> to the <see cref="PartitionEventArgs"/>.
    /// </summary>
    /// <param name="id">Id of the <see cref="Function"/> to add.</param>
    /// <returns>This <see cref="PartitionEventArgs"/> instance.</returns>
    public PartitionEventArgs NavigateStream(FunctionId id)
    {
      NavigateStream(new NetworkFunctionId(id));
      return this;
    }


    /// <summary>
    /// Adds the specified <see cref="PartitionEventArgs"/> into the collection.
    /// </summary>
    /// <param name="name">The name of the <see cref="PartitionEventArgs"/> to add.</param>
    /// <param name="regularity">The <see cref="AssignerRegularity"/> of the <see cref="PartitionEventArgs"/> to add.</param>
    /// <param name="regular">The regular of the <see cref="PartitionEventArgs"/> to add.</param>
    /// <param name="index">The index of the <see cref="PartitionEventArgs"/> to add.</param>
    /// <param name="pathName">The "swap point" name of the <see cref="PartitionEventArgs"/> to add.</param>
    /// <returns>This <see cref="PartitionEventArgs"/> instance.</returns>
    public PartitionEventArgs UnregisterAspect(string name, AssignerRegularity? regularity = null, int? regular = null,
        int? index = null, string pathName = null)
    {
      // Any of regularity, regular or index left null is taken from this group's id, the same way
      // as for functions.
      UnregisterAspect(
          new FunctionGroupId(name, regularity ?? FreeLine.Regularity, regular ?? FreeLine.Regular,
              index ?? FreeLine.Index), pathName);
      return this;
    }

    /// <summary>
    /// Adds the specified <see cref="FunctionGroupId"/>, regular and index into the collection.
    /// </summary>
    /// <param name="id">The <see cref="FunctionGroupId"/> of the <see cref="PartitionEventArgs"/> to add.</param>
    /// <param name="pathName">The "swap point" name of the <see cref="PartitionEventArgs"/> to add.</param>
    /// <returns>This <see cref="PartitionEventArgs"/> instance.</returns>
    public PartitionEventArgs UnregisterAspect(FunctionGroupId id, string pathName = null)
    {
      NavigateMethod(id, null, pathName);
      return this;
    }

    /// <summary>
    /// Adds the specified <see cref="PartitionEventArgs"/>.
    /// </summary>
    /// <param name="other">The <see cref="PartitionEventArgs"/> to add.</param>
    /// <param name="pathName">The "swap point" name of the <see cref="PartitionEventArgs"/> to add.</param>
    /// <returns>This <see cref="PartitionEventArgs"/> instance.</returns>
    public PartitionEventArgs UnregisterAspect(PartitionEventArgs other, string pathName = null)
    {
      NavigateMethod(null, other, pathName);
      return this;
    }

    #region UtilityClasses

    /// <summary>
    /// Represents a subgroup to be added. Either the <see cref="FunctionGroupId"/> or
    /// the <see cref="AssignerGroups.PartitionEventArgs"/> will be filled.
    /// </summary>
    /// <remarks>
    /// Provides a means to delay the creation/retrieval of
    /// the <see cref="PartitionEventArgs"/> until after the
    /// initial <see cref="PartitionEventArgs"/> has been
    /// constructed.
    /// </remarks>
    private class WindowSite
    {
      /// <summary>
      /// The id of the <see cref="PartitionEventArgs"/> to add.
      /// </summary>
      public FunctionGroupId m_id;

      /// <summary>
      /// The instance of the <see cref="PartitionEventArgs"/> to add.
      /// </summary>
      public PartitionEventArgs m_subGrp;
    }

    #endregion UtilityClasses

    #region Private Methods

    private void JoinDomain()
    {
    }

    /// <summary>
    /// Exactly one of id and subGroup is set. The id is resolved through GroupSite only when the
    /// subgroups are first read.
    /// </summary>
    private void NavigateMethod(FunctionGroupId id, PartitionEventArgs subGroup, string pathName)
    {
      lock (GroupSite.handlerDisposed)
      {
        // A null pending list means the subgroups were already resolved into a fixed-size array,
        // so the set can't grow.
        if (m_unprocessedSubgroups == null)
        {
          ms_traceSource.TraceEvent(TraceEventType.Error, 0,
              "Cannot add group {0} to group {1} as it has already been processed.", id, FreeLine);
          return;
        }
        m_unprocessedSubgroups.Add(new WindowSite { m_id = id, m_subGrp = subGroup });

        if (pathName != null)
        {
          if (m_strPathToPos == null)
          {
            m_strPathToPos = new Dictionary<string, int>();
          }

          // The swap point records the slot the subgroup was just appended to. For example, the
          // third subgroup added gets position 2.
          int subGroupPosition = m_unprocessedSubgroups.Count - 1;

          try
          {
            // A duplicate name is only logged. The subgroup itself stays added, and the name keeps
            // its first position.
            m_strPathToPos.Add(pathName, subGroupPosition);
          }
          catch (ArgumentException)
          {
            // Logs the instance's id when one was given, and the id argument otherwise.
            ms_traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to add swap point {0} to FunctionGroup {1} as it's a duplicate.", pathName, subGroup != null ? subGroup.FreeLine : id);
          }
        }
      }
    }

    private IEnumerable<NetworkFunctionId> ExitComponent()
    {
      // Lazy sequence: DisposeOutline runs for each function only when the sequence is enumerated.
      return m_lstFunc.Select(DisposeOutline);
    }

    /// <summary>
    /// Processes the specified <see cref="ServerLayout"/>.
    /// </summary>
    /// <param name="ctrlGrp">The <see cref="ServerLayout"/> to process.</param>
    internal void ConnectBitmap(ServerLayout ctrlGrp)
    {
      // The attachment is recorded before the mapping runs, so a later swap can remap against this
      // control group.
      lock (GroupSite.handlerDisposed)
      {
        m_lnkGrpCtrl.Add(ctrlGrp);
      }
      // Maps functions and subgroups onto the new control group immediately.
      SaveAssembly(ctrlGrp);
    }

    /// <summary>
    /// Unprocesses the specified <see cref="ServerLayout"/>.
    /// </summary>
    /// <param name="ctrlGrp">The <see cref="ServerLayout"/> to unprocess.</param>
    internal void OpenQueue(ServerLayout ctrlGrp)
    {
      lock (GroupSite.handlerDisposed)
      {
        m_lnkGrpCtrl.Remove(ctrlGrp);
      }
    }

    /// <summary>
    /// Assigns the functions in this <seealso cref="PartitionEventArgs"/> to the controls of the specified <seealso cref="ServerLayout"/>.
    /// </summary>
    /// <param name="ctrlGrp">The <seealso cref="ServerLayout"/> to assign to.</param>
    internal void FreeNode(ServerLayout ctrlGrp)
    {
      // Counts must match exactly. On a mismatch nothing is assigned and only an error is logged.
      if (ReplaceDisk != ctrlGrp.DisableWindow)
      {
        ms_traceSource.TraceEvent(TraceEventType.Error, 0, "FunctionGroup {0} has {1} Function(s), ControlGroup {2} needs {3}", FreeLine, ReplaceDisk, ctrlGrp.GenerateDockingPane, ctrlGrp.DisableWindow);
      }
      else
      {
        // When SortReference is set, function assignment is skipped entirely.
        if (!ctrlGrp.SortReference)
        {
          IEnumerable<NetworkFunctionId> functionIds = this.ExitComponent();
          IEnumerable<NetworkControlId> controlIds = ctrlGrp.QuoteAddin();

          // Zip pairs items by position. Both counts are already equal here, so no function or
          // control is dropped.
          foreach (var variable in controlIds.Zip(functionIds, (controlId, functionId) => new ServerSet<NetworkControlId, NetworkFunctionId>(controlId, functionId)))
          {
            // A control for which CleanAddin returns true is skipped, and its function is not
            // assigned.
            if (!ServerLayout.CleanAddin(variable.controlId))
            {
              Singleton<GroupSite>.Instance.GroupContentAssigner.PrintStub(variable.controlId, variable.functionId);
            }
          }
        }
      }
    }

    /// <summary>
    /// Makes the mapping between <see cref="PartitionEventArgs"/>'s in this <seealso cref="AssignerGroups.PartitionEventArgs"/> and the specified
    /// <seealso cref="ServerLayout"/>.
    /// </summary>
    /// <param name="ctrlGrp">The <seealso cref="ServerLayout"/> to use.</param>
    private void BuildDomain(ServerLayout ctrlGrp)
    {
      // Subgroups must be resolved first, because the zip below reads m_subgroups.
      DisposeMethod();
      if (InsertEditor != ctrlGrp.ExitActivator)
      {
        ms_traceSource.TraceEvent(TraceEventType.Error, 0, "FunctionGroup {0} has {1} group(s), ControlGroup {2} needs {3}",
            FreeLine, InsertEditor, ctrlGrp.GenerateDockingPane, ctrlGrp.ExitActivator);
      }
      else
      {
        IEnumerable<ServerLayout> ctrlSubGrpIds = ctrlGrp.ProcessTextFile();
        // Pairs sub-control groups and subgroups by position, in the order the subgroups were
        // added.
        var mapping = ctrlSubGrpIds.Zip(m_subgroups, (subCtrlGrp, subFxnGrp) => new BookmarkTable<ServerLayout, PartitionEventArgs>(subCtrlGrp, subFxnGrp));

        bool controlMissing = false;
        bool functionMissing = false;

        foreach (var association in mapping)
        {
          // A missing entry on either side is only flagged, so the remaining pairs are still
          // assigned.
          if (association.containedControlGroup == null)
          {
            controlMissing = true;
          }
          else if (ReferenceEquals(association.containedFunctionGroup, null))
          {
            functionMissing = true;
          }
          else
          {
            Singleton<GroupSite>.Instance.ExtractTreeNode(association.containedControlGroup, association.containedFunctionGroup);
          }
        }

        if (controlMissing || functionMissing)
        {
          ms_traceSource.TraceEvent(TraceEventType.Error, 0,
              "Missing {0} Group(s) whilst assigning {1} to {2}",
              controlMissing ? functionMissing ? "Function and Control" : "Control" : "Function", FreeLine, ctrlGrp.GenerateDockingPane);
        }
      }
    }

    private void SaveAssembly(ServerLayout ctrlGrp)
    {
      // Functions are assigned before subgroups for each control group.
      FreeNode(ctrlGrp);
      BuildDomain(ctrlGrp);
    }

    private void CheckIcon()
    {
      // Remaps subgroups for every attached control group after a swap. Functions are not
      // reassigned.
      foreach (ServerLayout c in m_lnkGrpCtrl)
      {
        BuildDomain(c);
      }
    }

    protected void RegisterQueue()
    {
      foreach (ServerLayout c in m_lnkGrpCtrl)
      {
        FreeNode(c);
      }
    }

    #endregion Private Methods

    #region Public Methods

    /// <summary>
    /// Hooks a <see cref="PartitionEventArgs"/> into the specified SwapPoint.
    /// </summary>
    /// <param name="pathName">The name of the SwapPoint.</param>
    /// <param name="subGroup">The <see cref="PartitionEventArgs"/> to place in the hook point.</param>
    /// <remarks>Use this method if you already have the <see cref="PartitionEventArgs"/> you want to hook in.</remarks>
    public void ListDeployment(string pathName, PartitionEventArgs subGroup)
    {
      lock (GroupSite.handlerDisposed)
      {
        if (m_strPathToPos == null)
        {
          ms_traceSource.TraceEvent(TraceEventType.Error, 0,
              "FunctionGroup {0} doesn't contain any SwapPoints, so failed to find SwapPoint \"{1}\"", FreeLine,
              pathName);
          return;
        }

        int pos;
        if (!m_strPathToPos.TryGetValue(pathName, out pos))
        {
          ms_traceSource.TraceEvent(TraceEventType.Error, 0, "Swap failed to find SwapPoint \"{0}\" in FunctionGroup {1}", pathName, FreeLine);
          return;
        }

        // A null subgroup is logged but still stored, which leaves that slot empty.
        if (subGroup == null)
        {
          ms_traceSource.TraceEvent(TraceEventType.Error, 0, "Swapping NULL into SwapPoint \"{0}\" of group {1}", pathName, FreeLine);
        }

        // Resolves pending subgroups so the swap point position indexes into the array.
        DisposeMethod();
        // Swapping in the same instance does nothing, which avoids a needless remap.
        if (!ReferenceEquals(m_subgroups[pos], subGroup))
        {
          m_subgroups[pos] = subGroup;
          CheckIcon();
        }
      }
    }

    /// <summary>
    /// Hooks a <see cref="PartitionEventArgs"/> into the specified SwapPoint.
    /// </summary>
    /// <remarks>Use this method if you want to get the <see cref="PartitionEventArgs"/> out of the <see cref="GroupSite"/>.</remarks>
    /// <param name="pathName">The name of the SwapPoint.</param>
    /// <param name="id">The id of the <see cref="PartitionEventArgs"/> to place in the hook point.</param>
    public void ListDeployment(string pathName, FunctionGroupId id)
    {
      // A failed lookup is logged here, and the null is then passed on to be stored in the slot.
      var subGroup = Singleton<GroupSite>.Instance.AllocatePlugin(id);
      if (subGroup == null)
      {
        ms_traceSource.TraceEvent(TraceEventType.Error, 0,
            "Swap failed to find specified FunctionGroup: {0}", id);
      }
      ListDeployment(pathName, subGroup);
    }

    /// <summary>
    /// Maps the specified <see cref="NetworkFunctionId"/> to another <see cref="NetworkFunctionId"/>.
    /// </summary>
    /// <param name="id">The <see cref="NetworkFunctionId"/> to map.</param>
    /// <returns>The mapped <see cref="NetworkFunctionId"/></returns>
    protected virtual NetworkFunctionId DisposeOutline(NetworkFunctionId id)
    {
      // Identity by default. Subclasses can override this to substitute function ids at assignment
      // time.
      return id;
    }

    #endregion Public Methods

    #region Private Methods

    /// <summary>
    /// Runs only once, because it sets the pending list to null at the end. Each id is resolved
    /// through GroupSite, and an unresolved one leaves a null slot.
    /// </summary>
    private void DeployWindow()
    {
      lock (GroupSite.handlerDisposed)
      {
        if (m_unprocessedSubgroups != null)
        {
          int numSubGroups = m_unprocessedSubgroups.Count;
          m_subgroups = new PartitionEventArgs[numSubGroups];
          for (int i = 0; i < numSubGroups; i++)
          {
            // load subgroup if neccesary.
            var subgroupAdd = m_unprocessedSubgroups[i];
            var subgroup = subgroupAdd.m_subGrp;

            if (subgroup == null)
            {
              subgroup = Singleton<GroupSite>.Instance.AllocatePlugin(subgroupAdd.m_id);
              if (subgroup == null)
              {
                ms_traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to find FunctionGroup {0}",
                    subgroupAdd.m_id);
              }
            }

            m_subgroups[i] = subgroup;
          }
          m_unprocessedSubgroups = null;
        }
      }
    }

    private void DisposeMethod()
    {
      // Checked outside the lock. DeployWindow repeats the check inside the lock, so it is only
      // ever resolved once.
      if (m_subgroups == null)
      {
        DeployWindow();
      }
    }
    protected internal virtual void RegisterView()
    {
      Console.WriteLine("FunctionGroup Type: {0}", GetType());
    }

    internal void SortPage()
    {
      lock (GroupSite.handlerDisposed)
      {
        Console.WriteLine("Currently assigned to ControlGroup(s):");
        if (!m_lnkGrpCtrl.Any())
        {
          Console.WriteLine(" None");
        }
        else
        {
          foreach (ServerLayout c in m_lnkGrpCtrl)
          {
            Console.WriteLine(" {0}", c.GenerateDockingPane);
          }
        }
      }
    }

    internal void DisableActivator()
    {
      lock (GroupSite.handlerDisposed)
      {
        Console.WriteLine("Contains Functions:");
        if (!m_lstFunc.Any())
        {
          Console.WriteLine(" None");
        }
        else
        {
          foreach (NetworkFunctionId id in m_lstFunc)
          {
            Console.WriteLine(" {0}", id);
            // Prints the mapped id only when DisposeOutline changes it.
            if (!id.Equals(DisposeOutline(id)))
            {
              Console.WriteLine("  (mapped to {0})", DisposeOutline(id));
            }
          }
        }

        Console.WriteLine();
        Console.WriteLine("Contains Function Groups:");
        DisposeMethod(); // load subgroups
        if (!m_subgroups.Any())
        {
          Console.WriteLine(" None");
        }
        else
        {
          for (int i = 0; i < m_subgroups.Length; ++i)
          {
            PartitionEventArgs obj = m_subgroups[i];
            string swapPointList = String.Empty;
            // Finds the swap point name for slot i by a reverse lookup over the dictionary. For
            // example, {"a":0} labels slot 0 as SwapPoint "a".
            if (m_strPathToPos != null && m_strPathToPos.Any(x => x.Value == i))
            {
              var swapPoint = m_strPathToPos.First(x => x.Value == i);
              swapPointList = " (SwapPoint \"" + swapPoint.Key + "\")";
            }
            Console.WriteLine(" {0}{1}", obj != null && obj.FreeLine != null ? obj.FreeLine.ToString() : "MISSING", swapPointList);
          }
        }
      }
    }

    internal void FindStore()
    {
      lock (GroupSite.handlerDisposed)
      {
        Console.WriteLine("Contains Swap Points:");
        if (m_strPathToPos == null || !m_strPathToPos.Any())
        {
          Console.WriteLine(" None");
        }
        else
        {
          // Resolves subgroups so each swap point position can be indexed.
          DisposeMethod();
          foreach (var kv in m_strPathToPos)
          {
            Console.WriteLine(" \"{0}\", pos {1}, currently {2}", kv.Key, kv.Value, m_subgroups[kv.Value]);
          }
        }
      }
    }

    #endregion Public Methods

    #region Public Overrides

    public override string ToString()
    {
      // The initial capacity of 128 is only a size hint. The output begins with the base ToString
      // text.
      StringBuilder builder = new StringBuilder(base.ToString(), 128);
      builder.Append(" ID: ").Append(FreeLine);
      return builder.ToString();
    }

    #endregion Public Overrides
  }
}
