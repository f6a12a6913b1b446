/*
 * Computes horizontal plot positions for a five-stage envelope. Each stage's time is scaled
 * against its maximum and added cumulatively. SetValue and SetMax store values under a lock and
 * recompute all positions only when something changed, then raise PlotDataChanged. ToYPosition
 * gives each stage's fixed vertical level.
 */
using PRIRORA.NetworkTypes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.DisplayUtils.Graphs;

public static class AfvTimeGraphCalcExtensions
{
    /// <summary>
    /// DelayTime and FallTime sit at level 0, and every other stage sits at 1.
    /// </summary>
    public static double ToYPosition(this AfvTimeGraphCalc.Parameter parameter)
    {
        switch (parameter)
        {
            case AfvTimeGraphCalc.Parameter.DelayTime:
            case AfvTimeGraphCalc.Parameter.FallTime :
                return 0;
            default:
                return 1;
        }
    }
}

public class AfvTimeGraphCalc
{
    public enum Parameter
    {
        DelayTime,
        RiseTime,
        OnTime,
        HoldTime,
        FallTime,
    }

    /// <summary>
    /// The enum's declaration order is the order in which positions accumulate in PlotChanged.
    /// </summary>
    public static readonly IEnumerable<Parameter> AllParameters = Enum.GetValues(typeof(Parameter)).Cast<Parameter>();
    public event EventHandler PlotDataChanged;
    private readonly object _lockObj = new();
    private readonly Dictionary<Parameter, double> _xPositions = AllParameters.ToDictionary(p => p, _ => 0.0);
    private readonly Dictionary<Parameter, double> _times = AllParameters.ToDictionary(p => p, _ => 0.0);
    /// <summary>
    /// Maximums start at 1, so a time of 1 at first counts as a full-width stage.
    /// </summary>
    private readonly Dictionary<Parameter, double> _maxTimes = AllParameters.ToDictionary(p => p, _ => 1.0);
    const double Power = 0.3;

    public void SetMax(Parameter parameter, double max)
    {
        // Negative input is ignored without recomputing or raising the event.
        if (max < 0)
        {
            return;
        }

        var changed = false;
        lock (_lockObj)
        {
            if (!_maxTimes[parameter].Equals(max))
            {
                _maxTimes[parameter] = max;
                changed = true;
            }
        }

        if (changed)
        {
            PlotChanged();
        }
    }

    public void SetValue(Parameter parameter, double value)
    {
        if (value < 0)
        {
            return;
        }

        var changed = false;
        lock (_lockObj)
        {
            if (!_times[parameter].Equals(value))
            {
                _times[parameter] = value;
                changed = true;
            }
        }

        if (changed)
        {
            PlotChanged();
        }
    }

    /// <summary>
    /// Each stage contributes (time / max)^0.3, and its position is the running sum divided by the
    /// stage count. If every time equals its max, the positions are 0.2, 0.4, 0.6, 0.8 and 1.0. A
    /// half-max time contributes about 0.81, and a zero max contributes 0.
    /// </summary>
    private void PlotChanged()
    {
        lock (_lockObj)
        {
            double sum = 0;
            foreach (var p in AllParameters)
            {
                var time = _times[p];
                var maxTime = _maxTimes[p];
                var x = maxTime == 0 ? 0 : Math.Pow(time / maxTime, Power);
                sum += x;
                _xPositions[p] = (sum) / AllParameters.Count();
            }
        }

        // Raised after the lock is released, so handlers can call back into this object.
        PlotDataChanged?.Invoke(this, EventArgs.Empty);
    }

    public double GetXPosition(Parameter parameter)
    {
        return _xPositions[parameter];
    }
}
