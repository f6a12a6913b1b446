using System;
using System.Diagnostics;
using PRIRORA.UIFramework;
using PRIRORA.Severity;

namespace PRIRORA.ViewModel.ConsoleConfig
{
  /// <!--
  /// Contains min, max values and a currents value of processing resources usage. Propagate changes through OnChanged events
  /// for the rest of the code to re-act.
  /// -->
  public class PathPoolUsageStatisticsViewModel : PRIRORA.UIFramework.ViewModel
  {
    private static readonly SeverityTraceSource s_tracer =
      new SeverityTraceSource("PathPoolUsageStatisticsViewModel");

    /// <summary>
    /// All counts start at 0, so the percentage starts at 0.
    /// </summary>
    public PathPoolUsageStatisticsViewModel()
    {

    }

    /// <summary>
    /// Allows to indicate usage in specific range by setting values in various properties.
    /// </summary>
    public double UsageLevelPercentageMax
    {
      // Fixed upper bound for the percentage display; it is not derived from any path count.
      get { return 100; }
    }

    /// <summary>
    /// Allows to indicate usage in specific range by setting values in various properties.
    /// </summary>
    public double UsageLevelPercentageValue
    {
      get { return m_usageLevelPercentageValue; }
      private set
      {
        m_usageLevelPercentageValue = value;
        OnPropertyChanged("UsageLevelPercentageValue");
      }
    }

    private double m_usageLevelPercentageValue;

    /// <summary>
    /// Set maximum level of usage. Current usage can only be expressed relatively to maximum available usage.
    /// </summary>
    /// <summary>
    /// Maximum available processing resources.
    /// </summary>
    public int MaxAvailableDspPaths
    {
      get { return m_MaxAvailableDspPaths; }
      set
      {
        // No equality check here, so assigning the same value still recomputes the percentage and
        // raises both notifications.
        m_MaxAvailableDspPaths = value;  // first of all we allow property to be modified.

        // Zero maximum maps to 0 percent instead of dividing by zero; with int operands it would
        // throw, with doubles it would give infinity or NaN.
        if (MaxAvailableDspPaths == 0)
          UsageLevelPercentageValue = 0;
        else
          UsageLevelPercentageValue = (NumOfEngagedInUsePaths * 100d) / MaxAvailableDspPaths; // This line has to be called after this.MaxAvailableDspPaths became greater than zero!

        // As this method is virtual, this event must be risen before property changed event, so that inherited classes
        // could modify effect UsageLevelPercentageValue modification will have on UI by modifying something else through
        // MaxAvailableDspPathsChanged event.
        OnMaxAvailableDspPathsChanged();

        OnPropertyChanged("MaxAvailableDspPaths");
      }
    }

    private int m_MaxAvailableDspPaths;

    /// <summary>
    /// Number of processing resources actually used at the moment. This value must always be less or equal to Source.MaxInstances. 
    /// </summary>
    public int NumOfEngagedInUsePaths
    {
      get { return m_numOfEngagedPaths; }
      set
      {
        // An unchanged value returns early, so no percentage update or notification fires.
        if (value == m_numOfEngagedPaths)
          return;

        // Negative counts are traced and clamped to 0 rather than rejected, so the stored value
        // can differ from what was assigned.
        if (value < 0)
        {
          s_tracer.TraceEvent(TraceEventType.Error, 0, "NumOfEngagedInUsePaths_set was provided with negative value {0}", value);
          value = 0;
        }

        // The field must be stored before the percentage is recomputed, because the calculation
        // reads it back through the property.
        m_numOfEngagedPaths = value;  // first of all we allow property to be modified.

        // The percentage is always in-use paths against the DSP maximum, e.g. 12 of 48 gives 25.
        // Nothing caps it, so 60 of 48 shows 125 against the fixed maximum of 100.
        if (MaxAvailableDspPaths == 0)
          UsageLevelPercentageValue = 0;
        else
          UsageLevelPercentageValue = (NumOfEngagedInUsePaths * 100d) / MaxAvailableDspPaths; // This line has to be called after this.MaxAvailableDspPaths became greater than zero!
        // Unlike the maximum setter, the property notification is raised before the custom event
        // here.
        OnPropertyChanged("NumOfEngagedInUsePaths"); // raise the event that property changed.
        OnNumOfEngagedInUsePathsChanged();
      }
    }

    /// <summary>
    /// Number of processing resources used instantiated in memory. This value must always be less or equal to Source.MaxInstances. 
    /// </summary>
    public int NumOfEngagedDspPaths
    {
      get { return m_numOfEngagedDspPaths; }
      set
      {
        if (value != m_numOfEngagedDspPaths)
        {
          if (value < 0)
          {
            s_tracer.TraceEvent(TraceEventType.Error, 0, "NumOfEngagedDspPaths_set was provided with negative value {0}", value);
            value = 0;
          }

          // This count has no effect on the percentage; only its own notification is raised.
          m_numOfEngagedDspPaths = value;  // first of all we allow property to be modified.

          OnPropertyChanged("NumOfEngagedDspPaths"); // raise the event that property changed.
        }
      }
    }

    /// <summary>
    /// Maximum of processing resources which can be actually used at any given point of time, but can be instantiated in memory in various states.
    /// </summary>
    public int MaxAvailableInUsePaths
    {
      get { return m_MaxAvailableInUsePaths; }
      set
      {
        // Stored and announced only; it has no effect on the percentage and has no equality or
        // sign check.
        m_MaxAvailableInUsePaths = value;  // first of all we allow property to be modified.
        OnPropertyChanged("MaxAvailableInUsePaths"); // raise the event that property changed.
      }
    }

    /// <summary>
    /// Occured when number of actually used resources changed.
    /// </summary>
    public event EventHandler NumOfEngagedInUsePathsChanged;

    /// <summary>
    /// Rises <see cref="NumOfEngagedInUsePathsChanged"/> event.
    /// </summary>
    protected virtual void OnNumOfEngagedInUsePathsChanged()
    {
      if (NumOfEngagedInUsePathsChanged != null)
        NumOfEngagedInUsePathsChanged(this, EventArgs.Empty);
    }

    /// <summary>
    /// Occured when maximum available processing resources changed.
    /// </summary>
    public event EventHandler MaxAvailableDspPathsChanged;

    /// <summary>
    /// Rises <see cref="MaxAvailableDspPathsChanged"/> event. Inherited classes can override this method to preform on or before event actions.
    /// </summary>
    protected virtual void OnMaxAvailableDspPathsChanged()
    {
      if (MaxAvailableDspPathsChanged != null)
        MaxAvailableDspPathsChanged(this, EventArgs.Empty);
    }

    private int m_numOfEngagedDspPaths;
    private int m_numOfEngagedPaths;
    private int m_MaxAvailableInUsePaths;
  }
}
