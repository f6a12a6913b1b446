namespace GraphicsAssigner
{
  using System;
  using System.Collections.Generic;

  using PRIRORA.AssignerLib;
  using PRIRORA.GraphicsAssignerLib;
  using PRIRORA.NetworkTypes;

  using PRIRORA.Severity;

  using PRIRORA.UtilsLib;

  /// <summary>
  /// Communicates selected bus properties between fadermodule and pathblockfunction.
  /// </summary>
  public class SelectionResolverRegistryTree : Singleton<SelectionResolverRegistryTree>
  {
    /// <summary>
    /// The parent control.
    /// </summary>
    private readonly AutoEventAssignerControl parentControl;

    /// <summary>
    /// The selected function.
    /// </summary>
    private CommandStreamRegistryTree selectedFunction;

    /// <summary>
    /// The path function dictionary.
    /// </summary>
    private readonly Dictionary<Tuple<AssignerRegularity, int>, CommandStreamRegistryTree> pathFunctions = new Dictionary<Tuple<AssignerRegularity, int>, CommandStreamRegistryTree>();

    /// <summary>
    /// Initializes a new instance of the <see cref="SelectionResolverRegistryTree"/> class.
    /// </summary>
    public SelectionResolverRegistryTree()
    {
      // The constructor subscribes before assigning, so display and prepare callbacks raised
      // during assignment are not lost.
      this.parentControl = new AutoEventAssignerControl("FaderPathBlockCtrl", AssignerRegularity.FaderPathBlock);
      this.parentControl.DisplayChanged += this.OnDisplayChanged;
      this.parentControl.PrepareChanged += this.OnPrepareChanged;
      Assigner.TheAssigner.AssignByName(this.parentControl, "FocusFaderPath", AssignerRegularity.FocusFaderPath, 0, 0, AssignerFunctionLocation.SharedControl);
    }

    /// <summary>
    /// The trace source.
    /// </summary>
    private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("FaderPathBlock");

    /// <summary>
    /// Pages the activation prepared callback. This means that the page is hidden from the display.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="PrepareEventArgs"/> instance containing the event data.</param>
    private void OnPrepareChanged(object sender, PrepareEventArgs e)
    {
      // When nothing is selected no value is sent, and the control keeps whatever it last held.
      if (this.selectedFunction != null)
      {
        this.parentControl.Send(new RegularityRegularValueEventArgs(this.selectedFunction.Regularity, this.selectedFunction.Regular));
      }
    }

    /// <summary>
    /// Pages the activation confirmed callback. This means that the user has selected the page.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="ValueEventArgs"/> instance containing the event data.</param>
    private void OnDisplayChanged(object sender, ValueEventArgs e)
    {
      var valueEventArgs = e as RegularityRegularValueEventArgs;
      if (valueEventArgs == null)
      {
        return;
      }

      //// wanted function is now (0, 0, 0)
      if (valueEventArgs.Regularity == AssignerRegularity.NoRegularity)
      {
        if (this.selectedFunction != null)
        {
          this.selectedFunction.nodeHeaderAndchildUrl = false;
          this.selectedFunction = null;
        }
      }
      else
      {
        // The lookup creates the path function on first use and marks it selected, so the focused
        // path always has one.
        var current = this.RebuildBookmarkAndTestStream(valueEventArgs.Regularity, valueEventArgs.Regular, true);
        // The flag on the old function is cleared only when the selection actually moves, since
        // the lookup has just set it on the new one.
        if (this.selectedFunction != current)
        {
          if (this.selectedFunction != null)
          {
            this.selectedFunction.nodeHeaderAndchildUrl = false;
          }

          this.selectedFunction = current;
        }
      }
    }

    /// <summary>
    /// Tries the deactivate get page.
    /// </summary>
    /// <param name="pageFunction">The page function.</param>
    /// <param name="currentlyScrolled">if set to <c>true</c> [currently scrolled].</param>
    /// <returns></returns>
    private bool OnPageFunctionChanged(CommandStreamRegistryTree pageFunction, bool currentlyScrolled)
    {
      // A scrolled page becomes the selection and is published as the focused path; any other
      // change publishes no path.
      if (currentlyScrolled)
      {
        if (this.selectedFunction != pageFunction)
        {
          if (this.selectedFunction != null)
          {
            this.selectedFunction.nodeHeaderAndchildUrl = false;
          }

          this.selectedFunction = pageFunction;
        }

        this.parentControl.Send(new RegularityRegularValueEventArgs(pageFunction.Regularity, pageFunction.Regular));
      }
      else
      {
        // This clears the focused path on any non-scrolled callback, even one from a function that
        // was not selected.
        this.parentControl.Send(new RegularityRegularValueEventArgs(AssignerRegularity.NoRegularity, 0));
      }

      // Always reports the change as handled.
      return true;
    }

    /// <summary>
    /// Rebuilds the bookmark and test stream.
    /// </summary>
    /// <param name="urlList">The regularity.</param>
    /// <param name="cancelInitialized">The virtual pos if.</param>
    /// <param name="parentVersion">If set to <c>true</c> wantedSettings.</param>
    /// <returns></returns>
    public CommandStreamRegistryTree RebuildBookmarkAndTestStream(AssignerRegularity urlList, int cancelInitialized, bool parentVersion = false)
    {
      var key = new Tuple<AssignerRegularity, int>(urlList, cancelInitialized);

      // There is one function per regularity and regular pair; later calls reuse it, so the change
      // handler is attached only once.
      if (!this.pathFunctions.ContainsKey(key))
      {
        // The function's name is the same literal for every key; keys tell them apart.
        var pageFunction = new CommandStreamRegistryTree("FocusFaderPath()", cancelInitialized, urlList, 0, parentVersion);
        pageFunction.previousSyncObject += this.OnPageFunctionChanged;

        this.pathFunctions.Add(key, pageFunction);
      }

      // The flag is only ever set here, never cleared, so passing false leaves an existing
      // selection mark as it was.
      if (parentVersion)
      {
        this.pathFunctions[key].nodeHeaderAndchildUrl = true;
      }

      return this.pathFunctions[key];
    }
  }
}
