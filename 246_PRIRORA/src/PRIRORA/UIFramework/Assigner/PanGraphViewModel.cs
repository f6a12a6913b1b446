using System;
using System.Windows.Input;

namespace PRIRORA.UIFramework.Assigner
{
  /// <summary>
  /// This class exposes the limit and splitter positions of the pan graph on a fixed [0,10] control
  /// scale. The positions are derived from the four position and spread controls it is given and
  /// never owns.
  /// </summary>
  public class PanGraphViewModel : ViewModel
  {
    #region Constants
    private const double MinCtrlPosition = 0.0;
    private const double MaxCtrlPosition = 10.0;
    #endregion

    #region Private
    private readonly RealAssignerControlViewModel horizontalPositionViewMod;
    private readonly RealAssignerControlViewModel horizontalSpreadViewMod;
    private readonly RealAssignerControlViewModel verticalPositionViewMod;
    private readonly RealAssignerControlViewModel verticalSpreadViewMod;
    private EventHandler horizontalSpreadReducesPositionToMinChanged;
    private EventHandler verticalSpreadReducesPositionToMinChanged;
    private EventHandler verticalTravelInvertedChanged;
    #endregion

    #region Construction

    public PanGraphViewModel(RealAssignerControlViewModel horizontalPositionVm, RealAssignerControlViewModel horizontalSpreadVm, RealAssignerControlViewModel verticalPositionVm, RealAssignerControlViewModel verticalSpreadVm)
    {
      horizontalPositionViewMod = horizontalPositionVm;
      horizontalSpreadViewMod = horizontalSpreadVm;
      verticalPositionViewMod = verticalPositionVm;
      verticalSpreadViewMod = verticalSpreadVm;

      // The command is created before the handlers are attached, so it exists even if a handler
      // fires during construction.
      InitializeReapplySpreadValuesCommand();

      // Only the vertical position's display mode is watched, because only vertical travel can be
      // inverted.
      VerticalPosition.DisplayAsChanged += Vertical_DisplayChanged;

      HorizontalPosition.Value.ValueChanged += HorizontalPositionRangeChanged;
      VerticalPosition.Value.ValueChanged += VerticalPositionRangeChanged;

      HorizontalPosition.OutputValidityChanged += HorizontalPositionRangeChanged;
      VerticalPosition.OutputValidityChanged += VerticalPositionRangeChanged;

      HorizontalSpread.DisplayAsChanged += HorizontalSpreadDisplayAsChanged;
      VerticalSpread.DisplayAsChanged += VerticalSpreadDisplayAsChanged;

      HorizontalSpread.Value.MinimumChanged += HorizontalSpreadMinimumChanged;
      VerticalSpread.Value.MinimumChanged += VerticalSpreadMinimumChanged;

      HorizontalSpread.Value.ValueChanged += HorizontalSpreadRangeChanged;
      VerticalSpread.Value.ValueChanged += VerticalSpreadRangeChanged;

      HorizontalSpread.OutputValidityChanged += HorizontalSpreadRangeChanged;
      VerticalSpread.OutputValidityChanged += VerticalSpreadRangeChanged;
    }
    #endregion

    #region Properties

    public RealAssignerControlViewModel HorizontalPosition { get { return horizontalPositionViewMod; } }

    public RealAssignerControlViewModel HorizontalSpread { get { return horizontalSpreadViewMod; } }

    public RealAssignerControlViewModel VerticalPosition { get { return verticalPositionViewMod; } }

    public RealAssignerControlViewModel VerticalSpread { get { return verticalSpreadViewMod; } }

    public bool HorizontalSpreadReducesPositionToMin { get { return ReducesPositionToMin(HorizontalSpread); } }
    public bool VerticalSpreadReducesPositionToMin { get { return ReducesPositionToMin(VerticalSpread); } }

    public bool VerticalTravelInverted { get { return VerticalPosition.DisplayAs == NetworkTypes.DisplayAs.DisplayAsPanFrontRear; } }

    /// <summary>
    /// calculated min position of the horizontal spread control
    /// </summary>
    public double HorizontalMinimumCtrlPosition { get { return GetMinCtrlPosition(HorizontalSpread); } }
    /// <summary>
    /// calculated max position of the horizontal spread control
    /// </summary>
    public double HorizontalMaximumCtrlPosition { get { return GetMaxCtrlPosition(HorizontalSpread); } }

    /// <summary>
    /// calculated min position of the vertical spread control
    /// </summary>
    public double VerticalMinimumCtrlPosition { get { return GetMinCtrlPosition(VerticalSpread); } }
    /// <summary>
    /// calculated max position of the vertical spread control
    /// </summary>
    public double VerticalMaximumCtrlPosition { get { return GetMaxCtrlPosition(VerticalSpread); } }

    /// <summary>
    /// calculated min position of the horizontal spread splitter
    /// </summary>
    public double HorizontalSpreadMinimumCtrlPosition { get { return GetSpreadSplitterMinCtrlPosition(HorizontalPosition, HorizontalSpread); } }
    /// <summary>
    /// calculated max position of the horizontal spread splitter
    /// </summary>
    public double HorizontalSpreadMaximumCtrlPosition { get { return GetSpreadSplitterMaxCtrlPosition(HorizontalPosition, HorizontalSpread); } }

    /// <summary>
    /// calculated min position of the vertical spread splitter
    /// </summary>
    public double VerticalSpreadMinimumCtrlPosition { get { return GetSpreadSplitterMinCtrlPosition(VerticalPosition, VerticalSpread); } }
    /// <summary>
    /// calculated max position of the vertical spread splitter
    /// </summary>
    public double VerticalSpreadMaximumCtrlPosition { get { return GetSpreadSplitterMaxCtrlPosition(VerticalPosition, VerticalSpread); } }
    #endregion

    #region Events

    /// <summary>
    /// when this event has fired for the horizontal group, the pan graph that the view model belongs to must re-apply the
    ///  HorizontalSpread.Value.Value to itself
    /// </summary>
    public event EventHandler HorizontalSpreadReducesPositionToMinChanged
    {
      add { horizontalSpreadReducesPositionToMinChanged = (EventHandler)Delegate.Combine(horizontalSpreadReducesPositionToMinChanged, value); }
      remove { horizontalSpreadReducesPositionToMinChanged = (EventHandler)Delegate.Remove(horizontalSpreadReducesPositionToMinChanged, value); }
    }

    protected virtual void OnHorizontalSpreadReducesPositionToMinChanged()
    {
      // The property notification goes out before the event, so a handler re-applying the spread
      // already sees the new flag through bindings.
      OnPropertyChanged("HorizontalSpreadReducesPositionToMin");
      horizontalSpreadReducesPositionToMinChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// when this event has fired for the vertical group, the pan graph that the view model belongs to must re-apply the
    ///  VerticalSpread.Value.Value to itself
    /// </summary>
    public event EventHandler VerticalSpreadReducesPositionToMinChanged
    {
      add { verticalSpreadReducesPositionToMinChanged = (EventHandler)Delegate.Combine(verticalSpreadReducesPositionToMinChanged, value); }
      remove { verticalSpreadReducesPositionToMinChanged = (EventHandler)Delegate.Remove(verticalSpreadReducesPositionToMinChanged, value); }
    }

    protected virtual void OnVerticalSpreadReducesPositionToMinChanged()
    {
      OnPropertyChanged("VerticalSpreadReducesPositionToMin");
      verticalSpreadReducesPositionToMinChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Fires when the vertical position control's display as is changed.
    /// The pan graph must then re-apply the VerticalPosition.Value.Value to itself
    /// </summary>
    public event EventHandler VerticalTravelInvertedChanged
    {
      add { verticalTravelInvertedChanged = (EventHandler)Delegate.Combine(verticalTravelInvertedChanged, value); }
      remove { verticalTravelInvertedChanged = (EventHandler)Delegate.Remove(verticalTravelInvertedChanged, value); }
    }

    protected virtual void OnVerticalTravelInvertedChanged()
    {
      OnPropertyChanged("VerticalTravelInverted");
      verticalTravelInvertedChanged?.Invoke(this, EventArgs.Empty);
    }
    #endregion

    #region Commands
    public ICommand ReapplySpreadValuesCommand { get; private set; }

    private void InitializeReapplySpreadValuesCommand()
    {
      ReapplySpreadValuesCommand = new AttachedCommandBehavior.SimpleCommand()
      {
        ExecuteDelegate = x => ReapplySpreadValues(x)
      };
    }
    #endregion

    #region Private Methods
    private void Vertical_DisplayChanged(object sender, EventArgs e)
    {
      OnVerticalTravelInvertedChanged();
    }

    private void HorizontalSpreadDisplayAsChanged(object sender, EventArgs e)
    {
      // Display mode changes both the reduce-to-min flag and every limit formula, so all four
      // horizontal positions are re-announced.
      OnHorizontalSpreadReducesPositionToMinChanged();
      OnPropertyChanged("HorizontalMinimumCtrlPosition");
      OnPropertyChanged("HorizontalMaximumCtrlPosition");
      OnPropertyChanged("HorizontalSpreadMinimumCtrlPosition");
      OnPropertyChanged("HorizontalSpreadMaximumCtrlPosition");
    }

    private void VerticalSpreadDisplayAsChanged(object sender, EventArgs e)
    {
      // Display mode changes both the reduce-to-min flag and every limit formula, so all four
      // vertical positions are re-announced.
      OnVerticalSpreadReducesPositionToMinChanged();
      OnPropertyChanged("VerticalMinimumCtrlPosition");
      OnPropertyChanged("VerticalMaximumCtrlPosition");
      OnPropertyChanged("VerticalSpreadMinimumCtrlPosition");
      OnPropertyChanged("VerticalSpreadMaximumCtrlPosition");
    }

    /// <summary>
    /// The spread minimum decides whether the splitter uses the negative-range layout, so the
    /// splitter limits must be recomputed.
    /// </summary>
    private void HorizontalSpreadMinimumChanged(object sender, EventArgs e)
    {
      OnPropertyChanged("HorizontalSpreadMinimumCtrlPosition");
      OnPropertyChanged("HorizontalSpreadMaximumCtrlPosition");
    }

    private void VerticalSpreadMinimumChanged(object sender, EventArgs e)
    {
      OnPropertyChanged("VerticalSpreadMinimumCtrlPosition");
      OnPropertyChanged("VerticalSpreadMaximumCtrlPosition");
    }

    /// <summary>
    /// Raised for both value and validity changes on the position. Only the splitter limits depend
    /// on the position.
    /// </summary>
    private void HorizontalPositionRangeChanged(object sender, EventArgs e)
    {
      OnPropertyChanged("HorizontalSpreadMinimumCtrlPosition");
      OnPropertyChanged("HorizontalSpreadMaximumCtrlPosition");
    }

    private void VerticalPositionRangeChanged(object sender, EventArgs e)
    {
      OnPropertyChanged("VerticalSpreadMinimumCtrlPosition");
      OnPropertyChanged("VerticalSpreadMaximumCtrlPosition");
    }

    /// <summary>
    /// Raised for both value and validity changes on the spread. The control limits read the spread
    /// value and validity.
    /// </summary>
    private void HorizontalSpreadRangeChanged(object sender, EventArgs e)
    {
      OnPropertyChanged("HorizontalMinimumCtrlPosition");
      OnPropertyChanged("HorizontalMaximumCtrlPosition");
    }

    private void VerticalSpreadRangeChanged(object sender, EventArgs e)
    {
      OnPropertyChanged("VerticalMinimumCtrlPosition");
      OnPropertyChanged("VerticalMaximumCtrlPosition");
    }
    private bool ReducesPositionToMin(RealAssignerControlViewModel vm)
    {
      // Every display mode except Centered is treated as reducing the position toward the minimum.
      return vm.DisplayAs != NetworkTypes.DisplayAs.DisplayAsPanWidth;
    }

    private bool NegativeRange(RealAssignerControlViewModel vm)
    {
      // A spread whose minimum is below zero switches the splitter to the half-range, mirrored
      // layout.
      return vm.Value.Minimum < 0;
    }

    private double GetMinCtrlPosition(RealAssignerControlViewModel vm)
    {
      // Control positions are on the range [0,10].
      // The spread position is a percent of this range.
      double minPosition = 0;

      // While the output is not valid, the limits fall back to the full range [0,10].
      if (vm.OutputValid == NetworkTypes.OutputValidity.OutputValid)
      {
        if (!ReducesPositionToMin(vm))
        {
          // Centered spread eats into both ends, so each side moves by half the range per 100
          // percent. Example: Value 40 gives |0.4| * 5 = 2.0. The sign of the spread is ignored.
          minPosition += (Math.Abs(vm.Value.Value / 100)) * 5;
        }
      }

      return minPosition;
    }

    private double GetMaxCtrlPosition(RealAssignerControlViewModel vm)
    {
      // Control positions are on the range [0,10].
      // The spread position is a percent of this range.
      double maxPosition = MaxCtrlPosition;

      if (vm.OutputValid == NetworkTypes.OutputValidity.OutputValid)
      {
        if (ReducesPositionToMin(vm))
        {
          // Spread that reduces toward the minimum takes the full range off the top only. Example:
          // Value 40 gives 10 - 4 = 6.
          maxPosition -= (Math.Abs(vm.Value.Value / 100)) * MaxCtrlPosition;
        }
        else
        {
          // Centered spread takes half the range off the top, matching the half taken off the
          // bottom. Example: Value 40 gives 10 - 2 = 8.
          maxPosition -= (Math.Abs(vm.Value.Value / 100)) * 5;
        }
      }

      return maxPosition;
    }

    private double GetSpreadSplitterMinCtrlPosition(RealAssignerControlViewModel position, RealAssignerControlViewModel spread)
    {
      // Control positions are on the range [0,10].
      // The min is fixed at 0 and the max OR the range is dynamic.
      double minSplitterPosition = MinCtrlPosition;

      // Without a negative spread minimum, the splitter min stays at 0 and only the max moves.
      if (NegativeRange(spread))
      {
        double normPosition = GetSpreadSplitterMaxCtrlPosition(position, spread);

        // The min mirrors the max about the ends of the range, so the gap from 0 equals the gap
        // below 10. Example: a splitter max of 7.5 gives a min of 2.5.
        minSplitterPosition += (MaxCtrlPosition - normPosition);
      }

      return minSplitterPosition;
    }

    private double GetSpreadSplitterMaxCtrlPosition(RealAssignerControlViewModel position, RealAssignerControlViewModel spread)
    {
      // Control positions are on the range [0,10].
      // The max is fixed at 10.0 and the min OR the range is dynamic.
      double maxSplitterPosition;

      // Linearly interpolate the splitter maximum position in the range [0,10].
      RealValueViewModel positionValue = position.Value;

      double normalizedPosition;
      if (ReducesPositionToMin(spread))
      {
        // Spread that reduces toward the minimum measures the position from Minimum as a fraction
        // of the full span. Example: Minimum 0, Maximum 100, Value 25 gives 0.25. A span of zero
        // (Maximum equal to Minimum) divides by zero and yields NaN or infinity.
        normalizedPosition = (positionValue.Value - positionValue.Minimum) / (positionValue.Maximum - positionValue.Minimum);
      }
      else
      {
        // Centered mode measures distance from the midpoint as a fraction of half the span.
        // Example: Minimum -50, Maximum 50, Value 25 gives |25 - 0| / 50 = 0.5, the same as Value
        // -25.
        normalizedPosition = Math.Abs((positionValue.Value - (positionValue.Maximum + positionValue.Minimum) / 2) / ((positionValue.Maximum - positionValue.Minimum) / 2));
      }

      if (NegativeRange(spread))
      {
        // A spread with a negative minimum uses half the control range, so the splitter max stays
        // within [5,10] for a normalized position in [0,1]. Example: normalized 0.5 gives 10 - 2.5
        // = 7.5.
        maxSplitterPosition = MaxCtrlPosition - (5 * normalizedPosition);
      }
      else
      {
        // A non-negative spread uses the full control range. Example: normalized 0.25 gives 10 -
        // 2.5 = 7.5.
        maxSplitterPosition = MaxCtrlPosition - (MaxCtrlPosition * normalizedPosition);
      }

      return maxSplitterPosition;
    }

    // NOTE: The following is required to trigger the necessary updates to the device
    // if maxing out on a combination.
    private void ReapplySpreadValues(object parameter)
    {
      // Assigning the value to itself is meant to raise the value-changed path again, so the
      // device is updated even though the number does not change.
      HorizontalSpread.Value.Value = HorizontalSpread.Value.Value;
      VerticalSpread.Value.Value = VerticalSpread.Value.Value;
    }
    #endregion
  }
}
