using System;
using JetBrains.Annotations;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
  /// <summary>
  ///   A path whose use is tracked as in use and enabled; enabling an in-use path
  ///   is limited by the capacity of the owning path list.
  /// </summary>
  internal class IconStack : BuilderInvoker, GroupSettings
  {
    private readonly LineContext idList;
    private readonly QueueTable nextAddress;

    /// <summary>
    ///   Indicates whether this Path is being used.
    /// </summary>
    private bool parentNode;

    /// <summary>
    ///   Indicates whether the this Path is available for use (ie meets user broadcasting prefs, and DSP capability).
    /// </summary>
    private bool categoryLength;

    /// <summary>
    /// The last argument controls whether a DSPDeallocated LineContext is created and refreshed
    /// each time the in-use state changes.
    /// </summary>
    public IconStack(AssignerRegularity nameToken, int reasonCount, QueueTable syncObjectLength, bool activeKeywords)
      : base(nameToken, reasonCount)
    {
      if (activeKeywords)
      {
        idList = new LineContext("DSPDeallocated", nameToken, reasonCount, 0, this);
        // idList exists only when activeKeywords is true, so UpdateMethod is subscribed only in
        // that case.
        InUseChanged += UpdateMethod;
      }

      nextAddress = syncObjectLength;

      categoryLength = false;
      parentNode = false;

      if (AssistantDesigner.InteropRegularities.Contains(nameToken))
      {
        Singleton<AssistantDesigner>.Instance.IncreaseProcess(nameToken, reasonCount, this);
      }
    }

    /// <summary>
    ///   Indicates whether the this Path is being used (ie linked with anything).
    /// </summary>
    public override bool InUse => parentNode;

    /// <summary>
    /// True while the path is enabled.
    /// </summary>
    public bool BuildTeltanex => categoryLength;

    public event EventHandler lockSet;

    private void DisconnectTreeNode()
    {
      var eventHandler = lockSet;
      eventHandler?.Invoke(this, EventArgs.Empty);
    }

    private void UpdateMethod(object nameToken, EventArgs reasonCount)
    {
      idList.PublishMethod();
    }

    /// <summary>
    ///   Sets whether this path is in use, resetting its generic functions as requested
    /// </summary>
    /// <param name="nameToken">True if the path is now in use</param>
    /// <param name="reasonCount">Whether functions with snapshot storage are reset (their storage is also registered)</param>
    /// <param name="syncObjectLength">Whether functions with showfile storage are reset</param>
    /// <param name="activeKeywords">Whether all other functions are reset</param>
    public bool AllocateOutline(bool nameToken, bool reasonCount, bool syncObjectLength, bool activeKeywords)
    {
      var d = true;
      foreach (var genericFunction in AllGenericFunctions)
      {
        bool reset;
        if (genericFunction.GenericStorage is SnapshotStorageGenericStorage)
        {
          reset = reasonCount;
        }
        else if (genericFunction.GenericStorage is ShowfileStorageGenericStorage)
        {
          reset = syncObjectLength;
        }
        else
        {
          reset = activeKeywords;
        }

        if (reset)
        {
          genericFunction.Reset();
        }

        if (reasonCount)
        {
          AssemblyType.AddCommand(genericFunction.GenericStorage);
        }
      }

      // Only enabled paths use a slot in the list's in-use and enabled set; a disabled path
      // changes its state without checking capacity.
      if (categoryLength)
      {
        if (nameToken)
        {
          d = nextAddress.FormatStream(this);
        }
        else
        {
          nextAddress.ExtractControl(this);
        }
      }

      if (d)
      {
        parentNode = nameToken;
        OnInUseChanged(false);
        // A path that becomes in use while still disabled asks AssistantDesigner to act.
        if (!BuildTeltanex)
        {
          CloneDeployment();
        }
      }

      return d;
    }

    /// <summary>
    /// Sets the enabled state. Returns false only if enabling an in-use path exceeds capacity;
    /// setting the same state again always returns true and raises no event.
    /// </summary>
    public bool UncheckPath(bool nameToken)
    {
      var d = true;

      if (nameToken != categoryLength)
      {
        if (parentNode)
        {
          if (nameToken)
          {
            d = nextAddress.FormatStream(this);
          }
          else
          {
            nextAddress.ExtractControl(this);
          }
        }

        if (d)
        {
          categoryLength = nameToken;
          DisconnectTreeNode();
          if (InUse)
          {
            CloneDeployment();
          }
        }
      }

      return d;
    }

    private static void CloneDeployment()
    {
      Singleton<AssistantDesigner>.Instance.AddWindow();
    }

    bool GroupSettings.CleanCommand()
    {
      // GroupSettings sees the path as needing action when it is in use but not enabled.
      return !BuildTeltanex && InUse;
    }

    bool GroupSettings.CheckOptions(out string nameToken)
    {
      nameToken = null;
      return UncheckPath(true);
    }

    void GroupSettings.ReduceIcon()
    {
      UncheckPath(false);
    }

    bool GroupSettings.ProcessBookmark()
    {
      return InUse;
    }
  }
}
