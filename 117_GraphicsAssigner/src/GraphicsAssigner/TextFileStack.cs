/*
 * Holds a scroll position as a real value and describes its range, from min to the scrolled item
 * count, in the prepare data. Input stores and echoes a new position. ClearControl changes the
 * item count, which CollatePrepareData reads when prepare data is rebuilt, and pulls the position
 * back if it lies past the new end.
 */
#region Using Directives
using PRIRORA.Severity;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
#endregion

namespace GraphicsAssigner
{
  /// <summary>
  /// Class implements a stepped scope function.
  /// </summary>
  public class TextFileStack : AssignerFunction
  {
    #region Consts
    public const double scaling = 10.0;
    public const double min = 0.0;
    #endregion

    #region Fields
    private double setCancel;
    private double currentOutput;
    #endregion

    #region Constructors
    /// <summary>
    /// Initialises a new instance of the <see cref="TextFileStack"/> class.
    /// </summary>
    public TextFileStack(string name, int regular, AssignerRegularity regularity, int index)
      : base(name
           , regularity
           , regular
           , index
           , DisplayAs.DisplayAsReal
           , new RealValueEventArgs(0)
           , InputValidity.InputInvalid
           , OutputValidity.OutputValid
           )
    {
      AddLegend("Scrl");
      AddLegend("Scroll");
    }
    #endregion

    #region Properties
    /// <summary>
    /// Gets the scrolled item count.
    /// </summary>
    /// <value>The scrolled item count.</value>
    public double ScrolledItemCount
    {
      get { return currentOutput; }
      private set { currentOutput = value; }
    }
    #endregion

    #region Event Handlers
    /// <summary>
    /// Handle the Input event.
    /// </summary>
    /// <param name="e">Event arguments.</param>
    protected override void Input(ValueEventArgs e)
    {
      var ie = e as RealValueEventArgs;
      if (ie != null)
      {
        // The last position received, which ClearControl checks against each new item count.
        setCancel = ie.RealValue;
        SendToDisplays(e);
      }
    }
    #endregion

    protected override void CollatePrepareData()
    {
      if (PrepareData == null)
      {
        PrepareData = new RealPrepareEventArgs();
      }
      var prepareData = (RealPrepareEventArgs) PrepareData;
      // Travel shrinks as the item count grows; for example, 50 items give 10.0/50 = 0.2.
      prepareData.TravelMultiplier = scaling/ScrolledItemCount;
      prepareData.MappingScale = ScaleType.Linear;
      prepareData.TravelMin = prepareData.ScaledMin = min;
      // Travel and scaled ranges both run from min to the item count, so positions map one-to-one.
      prepareData.TravelMax = prepareData.ScaledMax = ScrolledItemCount;
      base.CollatePrepareData();
    }

    public void ClearControl(double itemCount)
    {
      ScrolledItemCount = itemCount;
      // If the position is still inside the new range, only the prepare data is rebuilt. For
      // example, with position 30 and a new count of 20, it prepares again without a display
      // update, clamps the position to 20 and sends 20.
      if (setCancel <= itemCount)
      {
        PrepareAgain();
      }
      else
      {
        PrepareAgainNoDisplay();
        setCancel = ScrolledItemCount;
        SendToDisplays(new RealValueEventArgs(setCancel));
      }
    }
  }
}
