namespace GraphicsAssigner
{
  using System;
  using System.Collections.Generic;
  using System.Linq;

  using PRIRORA.AssignerLib;

  using PRIRORA.GraphicsAssignerLib;

  using PRIRORA.NetworkTypes;

  using Project;

  using PRIRORA.Severity;

  using PRIRORA.UtilsLib;

  /// <summary>
  /// Database manager for the registry tree.
  /// </summary>
  public class DatabaseManagerRegistryTree : Singleton<DatabaseManagerRegistryTree>
  {
    /// <summary>
    /// The overview stream.
    /// </summary>
    private LineStreamRegistryTree overviewStream;

    /// <summary>
    /// The focus fader path function.
    /// </summary>
    private FocusFaderPathFunction focusFaderPathFunction;

    /// <summary>
    /// Initializes a new instance of the <see cref="DatabaseManagerRegistryTree"/> class.
    /// </summary>
    public DatabaseManagerRegistryTree()
    {
    }

    /// <summary>
    /// The value for no selected path.
    /// </summary>
    private static readonly RegularityRegularValueEventArgs noPathValue = new RegularityRegularValueEventArgs(AssignerRegularity.NoRegularity, 0);

    /// <summary>
    /// Joins the tree node and test stream.
    /// </summary>
    public void JoinTreeNodeAndTestStream()
    {
      // The name given here is the function's user-defined name; the project item key below is a
      // separate literal and both are "FocusFaderPath".
      this.focusFaderPathFunction = new FocusFaderPathFunction("FocusFaderPath");
      this.overviewStream = Singleton<LineProviderRegistryTree>.Instance.DisconnectTeltanexAndTestStream("Overview") as LineStreamRegistryTree;
      // Subscribe only after both fields are set, because the handler reads the function and the
      // stream and returns early if either is missing.
      this.overviewStream.categoryEnabled += new ConfigAttributeRegistryTree(this.OnOverviewChanged);
    }

    /// <summary>
    /// Handles a change of the overview stream.
    /// </summary>
    /// <param name="first">The first value.</param>
    /// <param name="second">The second value.</param>
    private void OnOverviewChanged(int first, int second)
    {
      // Only a path value can be looked up in the overview; a null or other value type means there
      // is nothing to clear.
      var current = this.focusFaderPathFunction.LastDisplayedValue as RegularityRegularValueEventArgs;
      if (current == null || this.overviewStream == null)
      {
        return;
      }

      // A result of -1 means the focused path is no longer in the overview, so the focus is reset
      // to no path rather than left pointing at a removed path.
      if (this.overviewStream.DetachBuilder(0, current.Regular, current.Regularity) == -1)
      {
        // This goes straight to the displays, bypassing Input, so the reset is not marked as
        // unsaved data.
        this.focusFaderPathFunction.SendToDisplays(noPathValue);
      }
    }

    /// <summary>
    /// The function holding the focused fader path.
    /// </summary>
    private sealed class FocusFaderPathFunction : AssignerFunction, IProjectItem
    {
      /// <summary>
      /// The major version.
      /// </summary>
      private const int MajorVersion = 1;

      /// <summary>
      /// The minor version.
      /// </summary>
      private const int MinorVersion = 1;

      /// <summary>
      /// Whether there is unsaved data.
      /// </summary>
      private bool unsavedData;

      /// <summary>
      /// Initializes a new instance of the <see cref="FocusFaderPathFunction"/> class.
      /// </summary>
      /// <param name="name">
      /// The user-defined function name
      /// </param>
      public FocusFaderPathFunction(string name)
        : base(name, AssignerRegularity.FocusFaderPath, 0, 0, DisplayAs.Text, null, InputValidity.Two, OutputValidity.One, DisplayUnits.None)
      {
        // Without a client the function still works but is never saved with or loaded from a
        // project.
        if (Singleton<NodeRegistryTree>.Instance.Client != null)
        {
          Singleton<NodeRegistryTree>.Instance.Client.AddProjectItem(this, MementoSerializationScheme.Binary);
          Singleton<NodeRegistryTree>.Instance.Client.AddDataContractLz4Serialization(this, new List<Type> { typeof(FocusFaderPathMemento) });
        }
      }

      /// <summary>
      ///   The trace source.
      /// </summary>
      private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("FocusFaderPath");

      /// <summary>
      /// Forms the function input (command from CobraNet module). This function is called when something displayed on this function
      /// should be changed.
      /// </summary>
      /// <param name="e">
      /// The received value to display.
      /// </param>
      /// <remarks>
      /// <para>
      /// The inherited function will send a <see cref="ValueEventArgs"/> (which must be an appropriate type) to the display code.
      /// Internally, this function will make sure the type is correct and then call the <see cref="SendToDisplays"/> function.
      /// </para>
      /// <note>
      ///   This function is never called by native code: If you need a function to get the first display value, reexamine your design.
      /// </note>
      /// </remarks>
      protected override void Input(ValueEventArgs e)
      {
        var valueEventArgs = e as RegularityRegularValueEventArgs;

        if (valueEventArgs == null)
        {
          return;
        }

        // A repeated value is dropped so it neither refreshes the displays nor marks the project
        // as changed.
        if (valueEventArgs.Equals(this.LastDisplayedValue))
        {
          return;
        }

        // Slave regularities are never taken as the focused path; such a request leaves the
        // current focus unchanged.
        if (AssignerRegularityHelper.IsSlaveRegularity(valueEventArgs.Regularity))
        {
          return;
        }

        this.SendToDisplays(valueEventArgs);

        // Set only after a real change from the surface, so a loaded or cleared value does not
        // count as unsaved.
        this.unsavedData = true;
      }

      /// <summary>
      ///   Single method in the IProjectItem interface which should return the name of the item.
      /// </summary>
      /// <returns>
      ///   string containing unique name, used when calling the Load or Save methods.
      /// </returns>
      string IProjectItem.Name()
      {
        return "FocusFaderPath";
      }

      /// <summary>
      ///   Returns the suggested default name of the file for storing project data in, if BINARY memento serialization is used.
      ///   Otherwise the name part of the memento is of no significance.
      /// </summary>
      /// <returns>
      ///   The suggested file name.
      /// </returns>
      string IProjectItem.FileName()
      {
        // The file name reuses the item name, so both stay "FocusFaderPath" and renaming one
        // renames both.
        return ((IProjectItem)this).Name();
      }

      /// <summary>
      ///   Single method in the IProjectItem interface which should return the major version.
      /// </summary>
      /// <returns>
      ///   The major version.
      /// </returns>
      int IProjectItem.DataMajorVersion()
      {
        return FocusFaderPathFunction.MajorVersion;
      }

      /// <summary>
      ///   Returns the minor version.
      /// </summary>
      /// <returns>
      ///   The minor version.
      /// </returns>
      int IProjectItem.DataMinorVersion()
      {
        return FocusFaderPathFunction.MinorVersion;
      }

      /// <summary>
      ///   Gets a value indicating whether the source has unsaved data.
      /// </summary>
      /// <returns>
      ///   true if the source contains unsaved data; otherwise, false.
      /// </returns>
      bool IProjectItem.UnsavedData()
      {
        return this.unsavedData;
      }

      /// <summary>
      ///   The unsaved data flag has been cleared.
      /// </summary>
      void IProjectItem.ClearUnsavedDataFlag()
      {
        this.unsavedData = false;
      }

      /// <summary>
      ///   Save current state in a new memento.
      /// </summary>
      /// <param name="memento">
      ///   The memento, where the data should be saved.
      /// </param>
      /// <remarks>
      ///   When this method is called the module should create a memento object, fill it with data and put it into the project item memento.
      /// </remarks>
      void IProjectItem.Save(out ProjectItemMemento memento)
      {
        // A focus value of another type is stored as a null path, which Load then ignores.
        var pathMemento = new FocusFaderPathMemento { Path = this.LastDisplayedValue as RegularityRegularValueEventArgs };
        IProjectItem projectItem = this;
        // The unsaved flag is recorded as it stands at save time; clearing it is left to
        // ClearUnsavedDataFlag.
        memento = new ProjectItemMemento(pathMemento, projectItem.Name(), projectItem.FileName(), projectItem.DataMajorVersion(), projectItem.DataMinorVersion(), projectItem.UnsavedData());
      }

      /// <summary>
      ///   Load the state from a memento into this project item.
      /// </summary>
      /// <param name="memento">
      ///   The memento to load data from. The memento passed will be of the exact same type as the memento created under the Save call.
      /// </param>
      void IProjectItem.Load(ProjectItemMemento memento)
      {
        if (memento == null || memento.Memento == null)
        {
          // Missing data is treated as an error rather than as "no focused path".
          throw new NullReferenceException("Memento is null.");
        }

        var pathMemento = memento.Memento as FocusFaderPathMemento;

        if (pathMemento == null)
        {
          throw new InvalidCastException(string.Format("Memento is of type {0}, but expected {1}.", memento.Memento.GetType(), typeof(FocusFaderPathMemento)));
        }

        // A saved null path leaves the current focus untouched instead of clearing it.
        if (pathMemento.Path == null)
        {
          return;
        }

        // Sent to the displays directly, so loading does not set the unsaved flag.
        this.SendToDisplays(pathMemento.Path);
      }

      /// <summary>
      ///   The method is used when loading project data in another thread. Wait for the specified thread to finish.
      /// </summary>
      void IProjectItem.WaitForLoadCompletion()
      {
      }

      /// <summary>
      ///   The project has been cleared.
      /// </summary>
      /// <remarks>
      ///   This method should return the module to its initial load state for another project to be load.
      ///   On return of this project editing or running another project can be resumed.
      /// </remarks>
      void IProjectItem.Clear()
      {
        // Clearing resets to no path, matching the value the manager sends when the focused path
        // disappears.
        this.SendToDisplays(new RegularityRegularValueEventArgs(AssignerRegularity.NoRegularity, 0));
      }

      /// <summary>
      ///   Safe shut down (save any unsaved data when application is aborted externally).
      /// </summary>
      void IProjectItem.SafeShutdown()
      {
      }

      /// <summary>
      ///   Whether the item can handle project data from the current range of data memento version numbers.
      /// </summary>
      /// <param name="version">
      ///   The version number of the request check.
      /// </param>
      /// <returns>
      ///   True if version is supported, false otherwise.
      /// </returns>
      bool IProjectItem.CheckValidDataVersion(int version)
      {
        // Only the major version is checked: any data version up to 1 is accepted, and newer data
        // is rejected.
        return version <= ((IProjectItem)this).DataMajorVersion();
      }
    }
  }
}
