namespace PRIRORA.GenericFunctionLib
{
  using System.Linq;

  using PRIRORA.GenericFunctionLib;
  using PRIRORA.NetworkTypes;

  /// <summary>
  /// A boolean switch that may belong to a FormSiteRegistryTree group, which decides whether a
  /// change is accepted.
  /// </summary>
  public abstract class ImageAttributeRegistryTree : TemplateStackRegistryTree
  {
    /// <summary>The owning group of this switch.</summary>
    private readonly FormSiteRegistryTree group;

    /// <summary>Initializes a new instance of the <see cref="ImageAttributeRegistryTree" /> class.</summary>
    /// <param name="owningGroup">The group of the switch. May be null.</param>
    /// <param name="initialValue">The initial state of the switch.</param>
    protected ImageAttributeRegistryTree(FormSiteRegistryTree owningGroup, BoolValueEventArgs initialValue)
      : base(initialValue)
    {
      this.group = owningGroup;
      if (this.group != null)
      {
        // The switch registers itself during construction, before any derived constructor has run.
        this.group.QuoteOptions(this);
      }
    }

    private void FreeMemory()
    {
    }

    /// <summary>
    ///   Determines if the member's checked state can be changed given the current value of <paramref name="value" />.
    /// </summary>
    /// <param name="value">The BoolValueEventArgs that's currently being processed.</param>
    internal override void DetachSelection(ValueEventArgs value)
    {
      bool accept;

      if (this.group == null)
      {
        // A switch with no group accepts every change.
        accept = true;
      }
      else
      {
        // The cast throws if a switch receives a value other than a BoolValueEventArgs.
        BoolValueEventArgs boolValue = (BoolValueEventArgs)value;

        QueueSerializerRegistryTree grouping = this.GenericGrouping as QueueSerializerRegistryTree;

        // While the grouping has pending entries and AllocateNode is false, the group rules are
        // bypassed.
        if (grouping != null && grouping.DetachBuilder().Any() && !grouping.AllocateNode)
        {
          accept = true;
        }
        else
        {
          // The group can refuse the change; when accept is false the base class is not called and
          // the state stays the same.
          this.group.SplitStore(this, boolValue.BoolValue, out accept);
        }
      }

      // The base call runs only for an accepted change, so a refused change never reaches the base
      // class.
      if (accept)
      {
        base.DetachSelection(value);
      }
    }
  }
}
