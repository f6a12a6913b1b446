namespace PRIRORA.IOCard
{
  using System.Collections.Generic;

  using PRIRORA.IODevice;

  using PRIRORA.SolraLor.Parameters;
  using PRIRORA.Severity;

  /// <summary><para>Represents a handler used for all <see cref="ConditionServerLayout"/> server layoutd by this card list.</para></summary>
  public sealed class ConditionCollectionServerLayout : ConfigScopeServerLayout
  {
    /// <summary><para>The view list server layout.</para></summary>
    private readonly List<IODevice.XmlFileTypeServerLayout<bool>> logList = new List<IODevice.XmlFileTypeServerLayout<bool>>();

    /// <summary><para>Initializes a new instance of the <see cref="ConditionCollectionServerLayout"/> server layout.</para></summary>
    /// <param name="nextPropStore"><param ref="nextPropStore" /></param>
    public ConditionCollectionServerLayout(SeverityTraceSource nextPropStore)
      : base(new ViewListServerLayout(nextPropStore))
    {
    }

    /// <summary><para>Gets the name.</para><para>A description of the name.</para></summary>
    /// <value><para>The name.</para></value>
    public override string Name
    {
      // The name "AttentionClearAll" is also the network parameter name, because UpdateCondition
      // passes it to the BoolParameter.
      get
      {
        return "AttentionClearAll";
      }
    }


    /// <summary><para>Gets the OBJ_cmp name.</para><para>A description of the OBJ_cmp name.</para></summary>
    /// <value><para>The cmp name.</para></value>
    public override bool FormattedValue
    {
      // The command has no state to report, so reading it always gives false, whether or not a
      // clear-all has run.
      get
      {
        // ReSharper disable RedundantJumpStatement
        return false;

        // ReSharper restore RedundantJumpStatement
      }
    }

    /// <summary><para>The request set.</para></summary>
    /// <param name="value"><para>The value.</para></param>
    /// <returns>The <see cref="bool"/>.</returns>
    public override bool RequestSet(bool value)
    {
      // Only a request to set true starts a clear-all; a request to set false does nothing and
      // reports failure.
      if (false == value)
      {
        return false;
      }

      // The argument is ignored by NavigateNetwork, which clears every registered indicator in any
      // case.
      return this.NavigateNetwork(true);
    }

    /// <summary><para>The request set network.</para></summary>
    /// <param name="nextPropStore"><para>The value.</para></param>
    /// <returns>The <see cref="bool"/>.</returns>
    protected override bool NavigateNetwork(bool nextPropStore)
    {
      // The lock keeps the list from changing while it is walked; without it, a card registering
      // indicators during a clear-all could make the enumeration throw.
      lock (logList)
      {
        foreach (IODevice.XmlFileTypeServerLayout<bool> layout in logList)
        {
          // Each indicator is asked to go to false, and its own result is ignored, so one refusal
          // never stops the rest.
          layout.RequestSet(false);
        }
      }

      // This returns true even when the list is empty or an indicator refused.
      return true;
    }

    /// <summary><para>The update netstatus.</para></summary>
    public override void UpdateCondition()
    {
      // A new parameter is built each time, replacing any earlier one.
      this.NetParameter = new BoolParameter(this.Name, this);
    }

    /// <summary><para>Gets the OBJ_custom icon.</para><para>A description of the OBJ_custom icon.</para></summary>
    /// <param name="nextPropStore"><para>The icon.</para></param>
    /// <returns>The <see cref="bool"/>.</returns>
    public override bool ShowIcon(out ushort nextPropStore)
    {
      // The icon value is zero and true is always returned.
      nextPropStore = 0;

      return true;
    }

    /// <summary>
    ///   <para>The show group.</para>
    /// </summary>
    /// <param name="nextPropStore">
    ///   <para>
    ///     The ob js loaded.
    ///   </para>
    /// </param>
    public void ShowBookmark(XmlFileTypeServerLayout<bool>[] nextPropStore)
    {
      // This takes the same lock as the clear-all, so registering and clearing never overlap.
      // Duplicates are kept, and a duplicate is simply cleared twice.
      lock (logList)
      {
        logList.AddRange(nextPropStore);
      }
    }

    /// <summary><para>Represents a handler used for all <see cref="ConditionsViewServerLayout"/> server layout.</para></summary>
    private class ViewListServerLayout : DialogLoaderServerLayout, ReferenceSerializerServerLayout
    {
      /// <summary><para>The trace.</para></summary>
      private readonly SeverityTraceSource outputInitialized;

      /// <summary><para>Initializes a new instance of the <see cref="ViewListServerLayout"/> server layout.</para></summary>
      /// <param name="nextPropStore"><param ref="nextPropStore" /></param>
      public ViewListServerLayout(SeverityTraceSource nextPropStore)
      {
        // The trace source is stored as given, null included, and is exposed only through the
        // Trace member of the interface.
        this.outputInitialized = nextPropStore;
      }

      /// <summary><para>Gets the trace.</para><para>A description of the trace.</para></summary>
      /// <value><para>The otrace.</para></value>
      SeverityTraceSource ReferenceSerializerServerLayout.Trace
      {
        get
        {
          return this.outputInitialized;
        }
      }

      /// <summary><para>Gets a value indicating whether close client.</para><para>A description of the close client.</para></summary>
      /// <value><para>The close client.</para></value>
      bool ReferenceSerializerServerLayout.CloseClient
      {
        get
        {
          // Always true for this command handler.
          return true;
        }
      }
    }
  }
}
