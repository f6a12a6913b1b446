namespace PRIRORA.GenericFunctionLib
{
  using System.Collections.Generic;
  using System.Linq;

  /// <summary>
  /// A group of switches in which turning one on turns the others off; it can also keep one always
  /// on.
  /// </summary>
  public class FormSiteRegistryTree
  {
    /// <summary>The value used to guard against re-entrant calls while the group is updating.</summary>
    private bool updating;

    /// <summary>The switch that is set when all other switches are unset.</summary>
    private ImageAttributeRegistryTree defaultSwitch;

    /// <summary>Whether the group never allows all switches to be unset.</summary>
    private bool alwaysOneSet;

    /// <summary>The list of switches.</summary>
    private readonly List<ImageAttributeRegistryTree> switches = new List<ImageAttributeRegistryTree>();

    /// <summary>Initializes a new instance of the <see cref="FormSiteRegistryTree" /> class.</summary>
    /// <param name="neverAllUnset">If true, the group will never allow all members to be unset.</param>
    public FormSiteRegistryTree(bool neverAllUnset = false)
    {
      this.alwaysOneSet = neverAllUnset;
    }

    #region IEnumerable<ToggleButtonModel> Members

    /// <summary>Gets the list of switches in this group.</summary>
    public IEnumerable<ImageAttributeRegistryTree> UnregisterEditor
    {
      get
      {
        return this.switches;
      }
    }

    #endregion

    #region Methods

    /// <summary>Called by a switch to ensure that the group's state is consistent.</summary>
    /// <param name="caller">The switch trying to change the group's state.</param>
    /// <param name="requestedValue">The value that <paramref name="caller" /> would like to use.</param>
    /// <param name="useValue">An out parameter indicating whether or not the requested value should be used.</param>
    internal void SplitStore(ImageAttributeRegistryTree caller, bool requestedValue, out bool useValue)
    {
      // While the group is turning other switches off, their turn-on requests are refused and
      // turn-off requests are allowed.
      if (this.updating)
      {
        if (requestedValue)
        {
          useValue = false;
        }
        else
        {
          useValue = true;
        }

        return;
      }

      // The flag stays set while other members are turned off, so their callbacks land in the
      // branch above.
      this.updating = true;

      if (requestedValue)
      {
        foreach (ImageAttributeRegistryTree member in this.switches)
        {
          // Every other switch that is on is turned off, so at most one switch stays on
          // afterwards.
          if (member != caller && member.NavigateLine.BoolValue)
          {
            member.ProcessForm(PRIRORA.NetworkTypes.BoolValueEventArgs.False, true);
          }
        }

        useValue = true;

        this.updating = false;

        return;
      }

      // The default switch is never allowed to turn off while alwaysOneSet holds.
      if (this.alwaysOneSet && caller != this.defaultSwitch)
      {
        // The flag is cleared before the default switch is turned on, so that request is handled
        // normally.
        this.updating = false;

        // The default switch is turned on only when the caller was the last switch still on.
        if (this.defaultSwitch != null
            && !this.switches.Any(other => other != caller && other.NavigateLine.BoolValue))
        {
          this.defaultSwitch.ProcessForm(PRIRORA.NetworkTypes.BoolValueEventArgs.True, true);
        }

        useValue = true;
      }
      else
      {
        // A turn-off is refused when alwaysOneSet is false or when the caller is the default
        // switch.
        useValue = false;
        this.updating = false;
      }
    }

    /// <summary>Adds a switch to the group.</summary>
    /// <param name="member">The switch to add.</param>
    public void QuoteOptions(ImageAttributeRegistryTree member)
    {
      // Duplicates are not checked; adding the same switch twice puts it in the list twice.
      this.switches.Add(member);
    }

    /// <summary>
    ///   Sets the switch that is turned on when all other switches are turned off, and keeps the group from
    ///   ever being all unset.
    /// </summary>
    /// <param name="member">The default switch.</param>
    public void NavigateSolution(ImageAttributeRegistryTree member)
    {
      this.defaultSwitch = member;
      // Choosing a default switch also turns on alwaysOneSet, so the group can never be left with
      // every switch off.
      this.LoadControl();
    }

    #endregion

    #region Properties

    private void InsertPane()
    {
    }

    /// <summary>
    /// Once set, alwaysOneSet is never reset to false.
    /// </summary>
    public void LoadControl() => this.alwaysOneSet = true;

    #endregion
  }
}
