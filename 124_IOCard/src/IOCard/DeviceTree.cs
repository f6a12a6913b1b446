/*
 * Toggles two parameters taken from a TreeNodeHelper according to a third, boolean parameter whose
 * ValueUpdated event the constructor subscribes to. Each event passes the new value to ApplyState,
 * which either restores the cached values and enables both parameters, or caches their current
 * values, writes the defaults and disables them.
 */
using System;
using PRIRORA.SolraLor.Domains;
using Mode = PRIRORA.NetworkTypes.IODevice.RensaviaOutputPairSettings.ClockSelection;
using Rate = PRIRORA.NetworkTypes.IODevice.RensaviaOutputPairSettings.Rate;
using PRIRORA.IODevice;

namespace PRIRORA.IOCard
{
  /// <summary>
  /// Disables the RENSAVIA output clock selection and rate while the mode parameter reports off, and
  /// restores the values cached at switch-off when it reports on again.
  /// </summary>
  internal class DeviceTree : IDisposable
  {
    public const Mode DefaultClockSelection = default(Mode);
    public const Rate DefaultRate = default(Rate);
    /// <summary>
    /// These hold the values saved at the last switch-off. Until one happens they stay at their
    /// defaults, so an early true event restores DefaultClockSelection and DefaultRate.
    /// </summary>
    private Mode cacheConfig;
    private Rate cacheRate;
    private IODevice.SelectionStack<bool> modeParam;
    private IODevice.SelectionStack<Rate> rateParam;

    public DeviceTree (TreeNodeHelper handler)
    {
      var modeParameter = handler.RebuildReference;
      
      ClockSelectionParameter = handler.ConnectWindow;
      RateParameter = handler.ViewDockingPane;
      
      modeParameter.ValueUpdated += OnModeValueUpdated;
    }

    private IODevice.SelectionStack<bool> ClockSelectionParameter {
      get { return modeParam; }
      set { modeParam = value; }
    }

    private IODevice.SelectionStack<Rate> RateParameter {
      get { return rateParam; }
      set { rateParam = value; }
    }

    private void OnModeValueUpdated (object sender, PRIRORA.SolraLor.ParameterValueEventArgs<bool> args)
    {
      ApplyState(args.Value);
    }

    private void ApplyState (bool state)
    {
      IODevice.SelectionStack<bool> modeParam = ClockSelectionParameter;
      IODevice.SelectionStack<Rate> rateParam = RateParameter;
      if (modeParam == null || rateParam == null) {
        return;
      }
      // On restore each parameter is enabled before RequestSet, and on switch-off RequestSet comes
      // before disabling, so every write is issued while the parameter is enabled.
      if (state) {
        modeParam.IsEnabled = true;
        modeParam.RequestSet(ReferenceStream.RebuildNode(cacheConfig));
        rateParam.IsEnabled = true;
        rateParam.RequestSet(cacheRate);
      } else {
        cacheConfig = ReferenceStream.LoadMenuItem(modeParam.FormattedValue);
        modeParam.RequestSet(ReferenceStream.RebuildNode(DefaultClockSelection));
        modeParam.IsEnabled = false;
        cacheRate = rateParam.FormattedValue;
        rateParam.RequestSet(DefaultRate);
        rateParam.IsEnabled = false;
      }
    }

    ~DeviceTree ()
    {
      Dispose(false);
    }

    public void Dispose ()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Only the disposing path clears the parameters. After that, ApplyState returns at its null
    /// check, and the finalizer path changes nothing.
    /// </summary>
    private void Dispose (bool disposing)
    {
      if (disposing) {
        ClockSelectionParameter = null;
        RateParameter = null;
      }
    }
  }
}
