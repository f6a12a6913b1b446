namespace AudioServer
{
  using PRIRORA.AssignerLib;
  using PRIRORA.NetworkTypes;

  /// <summary>
  /// An assigner function for clearing a solo.
  /// </summary>
  internal class DockingPaneTree : TriggerSwitchAssignerFunction
  {
    /// <summary>
    /// The object to interact with for mapping a new solo channel from a solo channel token.
    /// </summary>
    private readonly OptionsEventArgs soloBus;

    /// <summary>
    /// Initializes a new instance of the <see cref="DockingPaneTree"/> class.
    /// </summary>
    /// <param name="name">The assigner function name.</param>
    /// <param name="regularity">The assigner function groups.</param>
    /// <param name="line">
    /// The assigner function line.  Used for the OLED view position on an X1 surface.
    /// </param>
    /// <param name="letter">
    /// The assigner function 'letter', used for determining the specific encoder the client assigns to.  Used in a
    /// position of < groups >< line >< letter> - for example - an  assigner function indicated by {Solo, 2, C} is
    /// the 'Solo 2' assigner on the 3rd (from 0) encoder of the client.
    /// </param>
    /// <param name="soloBus">
    /// The 'Solo' order in the list of solos.  In this case, matching the 'letter' - '2' for {Solo, 2, C}.
    /// </param>
    public DockingPaneTree(string name, AssignerRegularity regularity, int line, int letter, OptionsEventArgs soloBus)
      : base(
      name,
      regularity,
      line,
      letter,
      LedStatus.Flash,
      LedStatus.Dim,
      null)
    {
      // Two legends are given, a short and a long one, presumably for displays of differing width.
      this.AddLegends(new string[] { "Clr", "Clear" });
      // Stored after the base constructor runs, so nothing in base construction can reach the solo
      // bus through this field.
      this.soloBus = soloBus;
    }

    /// <summary>
    /// Resets the accumulator all the way to 0.
    /// </summary>
    protected override void TriggerInput()
    {
      // reset it fully down as clear means we're killing the solo
      this.soloBus.BatchBuildAddin(null);
    }

    /// <summary>
    /// Update this assigner functions status LED, as its solo may have become inactive or active when the user
    /// re-enabled its scale assigner function.
    /// </summary>
    public void PublishDisk()
    {
      // Flashing red marks a solo that can be cleared and dim red one that cannot; this must be
      // called again whenever GenerateDeployment changes, because the LED is not updated by
      // itself.
      this.SetReleasedLedStatus(this.soloBus.GenerateDeployment ? LedStatus.Flash : LedStatus.Dim);
    }
  }
}
