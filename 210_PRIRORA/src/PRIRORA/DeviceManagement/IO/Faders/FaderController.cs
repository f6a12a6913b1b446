/*
 * Runs one motorised fader: it maps between model positions 0 to MaxFaderPosition and the
 * calibrated physical range, drives the motor toward commanded positions and forwards touched
 * movements to a FaderPositionAssignerControl. Tile events feed HandlePositionEvent and
 * HandleTouchEvent, while SetPosition sends model positions out through FaderPositionOutput and
 * FaderMotorEnable. Calibration runs StartCalibration, then SetPositionFromCalibrationStep and
 * AddCalibrationReading per step, then EndCalibration, which sets the new limits. While
 * calibrating, touch, position forwarding and SetPosition are ignored.
 */
using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.DeviceManagement.AssignerControls;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;


namespace PRIRORA.DeviceManagement.IO.Faders
{
  public class FaderController
  {
    readonly int index;
    readonly FaderMotorEnable motorEnable;
    readonly FaderPositionOutput positionOutput;
    readonly FaderBackstopSwitchController backstopSwitch;

    static readonly SeverityTraceSource trace =
      new SeverityTraceSource("FaderController", SourceLevels.Warning);

    public static readonly int MinFaderPosition = 0;
    /// <summary>
    /// 32767 with high-resolution faders, otherwise 4095.
    /// </summary>
    public static readonly int MaxFaderPosition = Options.Options.HasHighResolutionFaders ? 32767 : 4095;

    /// <summary>
    /// 8 for high resolution and 1 otherwise, so the thresholds below cover the same travel either
    /// way: end offsets are 80 or 10, and FaderMoveThreshold is 16 or 2.
    /// </summary>
    static readonly int resolutionScale = (MaxFaderPosition + 1) / 4096;
    /// <summary>
    /// Share of the calibrated span added to the lower limit in EndCalibration when a backstop
    /// switch is present; it is zero when the option is off.
    /// </summary>
    static readonly double backstopPflFraction = Options.Options.HasBackstopPfl ? 0.020202020202020204 : 0.0;

    public static readonly int FaderMoveThreshold = 2 * resolutionScale;
    static readonly int minEndOffset = 10 * resolutionScale;
    static readonly int maxEndOffset = 10 * resolutionScale;

    /// <summary>
    /// Integer midpoint: 2047 at 4095 and 16383 at 32767.
    /// </summary>
    static readonly int midFaderPosition = MinFaderPosition + ((MaxFaderPosition - MinFaderPosition)/2);
    /// <summary>
    /// Distance that still counts as near the commanded position: 40 at 4095 and 327 at 32767.
    /// </summary>
    static readonly int positionTolerance = MaxFaderPosition/100;

    /// <summary>
    /// Each entry indexes calibrationPositions (0 min, 1 mid, 2 max); even faders go min, mid, max,
    /// mid, max, min.
    /// </summary>
    static readonly int[] evenFaderCalibrationSequence =
    {
      0,
      1,
      2,
      1,
      2,
      0
    };

    /// <summary>
    /// Odd faders start at max, so in the first three steps neighbouring faders travel in opposite
    /// directions; both sequences visit mid twice and end at min.
    /// </summary>
    static readonly int[] oddFaderCalibrationSequence =
    {
      2,
      1,
      0,
      1,
      2,
      0
    };

    public static readonly int NumCalibrationSteps = evenFaderCalibrationSequence.Length;

    static readonly int[] calibrationPositions =
    {
      MinFaderPosition,
      midFaderPosition,
      MaxFaderPosition
    };

    static readonly int numCalibrationPoints = calibrationPositions.Length;

    /// <summary>
    /// Last physical position reported by the tile, updated on every position event, whether
    /// calibrating or not.
    /// </summary>
    int currentPhysicalPosition = MinFaderPosition;
    bool isTouched;
    int calibratedMin;
    int calibratedMax;
    FaderPositionAssignerControl positionAssignerControl;
    /// <summary>
    /// Last model position sent; null forces the next SetPosition to send even an unchanged value.
    /// </summary>
    int? lastModelPosition;

    public FaderController(int faderIndex, 
                           FaderMotorEnable faderMotorEnable, FaderPositionOutput faderPositionOutput,
                           FaderBackstopSwitchController backstopSwitchController=null)
    {
      index = faderIndex;
      motorEnable = faderMotorEnable;
      positionOutput = faderPositionOutput;
      backstopSwitch = backstopSwitchController;
      isTouched = false;

      calibratedMin = MinFaderPosition;
      calibratedMax = MaxFaderPosition;
    }

    public int FaderIndex
    {
      get { return index; }
    }

    /// <summary>
    /// The current physical position expressed as a model position.
    /// </summary>
    internal int DisconnectFunction
    {
      get { return NormaliseInput(FaderPhysicalPosition); }
    }

    public void SetFaderPositionAssignerControl(FaderPositionAssignerControl control)
    {
      positionAssignerControl = control;
    }

    /// <summary>
    /// A disconnected tile sends no release, so a held touch is released here to let the motor and
    /// listeners leave their touched state, and an ongoing calibration is marked cancelled so
    /// EndCalibration keeps the old limits. The motor drive is then switched off, touched or not.
    /// </summary>
    public void HandleTileDisconnect()
    {
      if (isTouched)
      {
        trace.TraceEvent(TraceEventType.Error, "HandleTileDisconnect: Passing in un-touch on disconnection.");
        HandleTouchEvent(0);
      }

      if (InCalibrationMode)
      {
        calibrationMode = CalibrationMode.Cancelled;
      }

      motorEnable.Enable = false;
    }

    public void HandleTouchEvent(byte state)
    {
      if (InCalibrationMode)
        return;

      // Any nonzero state counts as touched, and touching cuts the motor so it does not fight the
      // hand.
      isTouched = state > 0;
      if (isTouched)
        motorEnable.Enable = false;

      if (positionAssignerControl != null)
        positionAssignerControl.HandleTouchEvent(isTouched);
      if (backstopSwitch != null)
        backstopSwitch.HandleFaderTouchEvent(isTouched);

      // On release the motor is re-enabled only if the fader sits more than positionTolerance from
      // the commanded position.
      if (!isTouched && !IsNearCommandedPosition(FaderPhysicalPosition))
        motorEnable.Enable = true;
    }

    /// <summary>
    /// Restarts the motor toward the last commanded position unless the fader is held.
    /// </summary>
    public void ReapplyFaderPosition()
    {
      if (!isTouched)
        motorEnable.Enable = true;
    }

    private bool IsNearCommandedPosition(int physicalPosition)
    {
      // The test is inclusive: with 4095 steps and a commanded 2000, 2040 is near and 2041 is not.
      return Math.Abs(physicalPosition - positionOutput.Position) <= positionTolerance;
    }

    public void HandlePositionEvent(int position)
    {
      FaderPhysicalPosition = position;

      // During calibration the reading is only flagged for AddCalibrationReading.
      if (InCalibrationMode)
      {
        hasNewReading = true;
        return;
      }

      if (isTouched)
      {
        if (positionAssignerControl != null)
        {
          // Touched movement is normalised and passed on as a model position, and the motor stays
          // off.
          var position2 = NormaliseInput(position);
          positionAssignerControl.HandlePositionEvent(position2);
          trace.TraceEvent(TraceEventType.Verbose,
            "Injecting physical position: {0}, model position: {1}", position, position2);
        }
      }
      else
      {
        // FaderMotorEnable switches the motor off after its timeout, so an untouched fader that
        // has been moved away from its target is driven back here.
        if (!motorEnable.Enable && !IsNearCommandedPosition(position))
          motorEnable.Enable = true;
      }
    }

    public void SetPosition(int position)
    {
      if (!InCalibrationMode)
      {
        // A repeated model position is dropped rather than sent again.
        if (position != lastModelPosition)
        {
          lastModelPosition = position;
          var physicalPosition = FromModelToPhysicalPosition(position);
          // While touched, the output position is updated but the motor stays off;
          // HandleTouchEvent drives the fader there on release.
          FaderMoveToPosition(physicalPosition, isTouched);
          trace.TraceEvent(TraceEventType.Verbose,
            "Setting model position: {0}, physical position: {1}", position, physicalPosition);
        }
      }
    }

    private void FaderMoveToPosition(int physicalPosition, bool touched)
    {
      positionOutput.Position = physicalPosition;
      if (!touched)
        motorEnable.Enable = true;
    }

    static double Interpolate(double value, double fromMin, 
                                        double fromMax, double toMin, double toMax)
    {
      // Linear mapping; values outside the source range extrapolate.
      var ratio = (value - fromMin) / (fromMax - fromMin);
      return toMin + ratio * (toMax - toMin);
    }

    private int FromModelToPhysicalPosition(int modelPosition)
    {
      // With 4095 steps and limits of 30 to 4000, model 2047 maps to 2014.5, which is truncated to
      // 2014.
      return (int)Interpolate(modelPosition, MinFaderPosition, MaxFaderPosition, calibratedMin, calibratedMax);
    }

    private int NormaliseInput(int physicalPosition)
    {
      // The reading is clamped to the calibrated range first, so with limits of 30 to 4000 a
      // reading of 20 gives 0 and 4050 gives 4095.
      return (int)Interpolate(Math.Min(Math.Max(physicalPosition, calibratedMin), calibratedMax),
        calibratedMin, calibratedMax, MinFaderPosition, MaxFaderPosition);
    }

    public void SetFaderNotchParameters()
    {
      if (backstopSwitch != null)
      {
        // The notch sits at the calibrated minimum, which EndCalibration may have raised by
        // backstopPflFraction.
        backstopSwitch.SetFaderBackstopSwitchNotchPosition(calibratedMin);
        backstopSwitch.SetFaderBackstopSwitchEnable(true);
      }
    }

    enum CalibrationMode
    {
      Off,
      Ongoing,
      /// <summary>
      /// Cancelled still counts as in calibration, so touch, position and SetPosition stay ignored
      /// until EndCalibration clears it.
      /// </summary>
      Cancelled
    }

    CalibrationMode calibrationMode;
    bool hasNewReading;

    public bool InCalibrationMode
    {
      get { return calibrationMode != CalibrationMode.Off; }
    }

    public bool CalibrationCancelled
    {
      get { return calibrationMode == CalibrationMode.Cancelled; }
    }

    /// <summary>
    /// Per point (min, mid, max): the running value and the number of readings taken.
    /// </summary>
    readonly int[] calibrationReadings = new int[numCalibrationPoints];
    readonly int[] calibrationReadingCounts = new int[numCalibrationPoints];

    public void StartCalibration()
    {
      trace.TraceEvent(TraceEventType.Information, string.Format("Starting calibration for fader {0}", FaderIndex));

      calibrationMode = CalibrationMode.Ongoing;

      for (var i = 0; i < numCalibrationPoints; i++)
      {
        // Each point starts at its nominal position, which stands if no reading arrives for it.
        calibrationReadings[i] = calibrationPositions[i];
        calibrationReadingCounts[i] = 0;
      }

      if (backstopSwitch != null)
        backstopSwitch.SetFaderBackstopSwitchEnable(false);

      // The motor is enabled even if the fader is touched, since touch events are ignored from
      // here on.
      FaderMoveToPosition(midFaderPosition, false);
    }

    public void SetPositionFromCalibrationStep(int step)
    {
      // Only an ongoing calibration moves the fader, so a cancelled one stays put; steps outside 0
      // to NumCalibrationSteps-1 are logged.
      if (calibrationMode == CalibrationMode.Ongoing)
      {
        if (IsValidCalibrationStep(step))
          FaderMoveToPosition(GetCalibrationPosition(step), false);
        else
          trace.TraceEvent(TraceEventType.Error, "SetFaderPositionFromCalibrationStep for fader {0} given invalid step {1}.", FaderIndex, step);
      }
    }

    static bool IsValidCalibrationStep(int step)
    {
      return 0 <= step && step < NumCalibrationSteps;
    }

    private int GetCalibrationPosition(int step)
    {
      var calibrationStepIndex = GetCalibrationPointIndex(step);
      return calibrationPositions[calibrationStepIndex];
    }

    private int GetCalibrationPointIndex(int step)
    {
      // Fader parity picks the sequence.
      return FaderIndex % 2 == 0 ? evenFaderCalibrationSequence[step] : oddFaderCalibrationSequence[step];
    }

    public void EndCalibration()
    {
      int lowerPosition, upperPosition;

      if (calibrationMode == CalibrationMode.Ongoing)
      {
        for (var i = 0; i < numCalibrationPoints; ++i)
        {
          // Only the mid point sums several readings; the ends always have a count of 1 or 0 and
          // keep their stored value. Mid readings of 2040 and 2056 sum to 4096 and average to
          // 2048.
          if (calibrationReadingCounts[i] > 1)
            calibrationReadings[i] = calibrationReadings[i] / calibrationReadingCounts[i];

          trace.TraceEvent(TraceEventType.Information, "Calibration for fader {0}: point {1}, count {2}, setpos {3}, readpos {4}",
            FaderIndex, i, calibrationReadingCounts[i], calibrationPositions[i], calibrationReadings[i]);
        }

        // Check that each position is above the one below. If not, use default
        var isBadReading = false;
        for (var i = 1; i < numCalibrationPoints; ++i)
        {
          // If any point lies above the next one, the whole set is rejected in favour of the
          // nominal positions.
          isBadReading |= calibrationReadings[i - 1] > calibrationReadings[i];
        }

        if (isBadReading)
        {
          Array.Copy(calibrationPositions, calibrationReadings, numCalibrationPoints);
          trace.TraceEvent(TraceEventType.Error
            , "Bad calibration for fader {0}; resetting to default calibration", FaderIndex);
        }

        // With a backstop switch, the lower limit is raised by backstopPflFraction of the span
        // between the min and max readings.
        lowerPosition = backstopSwitch != null
          ? (int) (calibrationReadings[0] + (calibrationReadings[numCalibrationPoints - 1] - calibrationReadings[0])*backstopPflFraction)
          : calibrationReadings[0];
        upperPosition = calibrationReadings[numCalibrationPoints - 1];
      }
      else
      {
        // Reached when calibration was cancelled or never started; the previous limits are
        // reapplied.
        lowerPosition = calibratedMin;
        upperPosition = calibratedMax;
        trace.TraceEvent(TraceEventType.Warning, "Fader Calibration for fader {0} cancelled so retaining previous calibration", FaderIndex);
      }

      // Every path ends here, which also leaves calibration mode and moves the fader to model 0.
      SetFaderMinMax(lowerPosition, upperPosition);
    }

    public void GetFaderMinMax(out int minPhysicalPosition, out int maxPhysicalPosition)
    {
      minPhysicalPosition = calibratedMin;
      maxPhysicalPosition = calibratedMax;
    }

    private void CheckCalibrationTolerance(int minPhysicalPosition, int maxPhysicalPosition)
    {
      // The allowed error is 10% of MaxFaderPosition, 409 at 4095; a breach is only logged, and
      // the limits are still applied.
      var maxError = (int) (MaxFaderPosition*0.1);
      if (Math.Abs(MinFaderPosition - minPhysicalPosition) > maxError)
        FaderController.trace.TraceEvent(TraceEventType.Warning, string.Format("New minimum fader value was outside tolerance for minimum value: {0}, Fader index {1}", minPhysicalPosition, FaderIndex));

      if (Math.Abs(MaxFaderPosition - maxPhysicalPosition) > maxError)
        FaderController.trace.TraceEvent(TraceEventType.Warning, string.Format("New maximum fader value was outside tolerance for maximum value: {0}, Fader index {1}", maxPhysicalPosition, FaderIndex));
    }

    public void SetFaderMinMax(int minPhysicalPosition, int maxPhysicalPosition)
    {
      CheckCalibrationTolerance(minPhysicalPosition, maxPhysicalPosition);

      calibratedMin = minPhysicalPosition;
      calibratedMax = maxPhysicalPosition;

      // Must come before SetPosition, which ignores calls while calibrating; clearing
      // lastModelPosition makes SetPosition(0) always send.
      calibrationMode = CalibrationMode.Off;
      lastModelPosition = null;
      SetPosition(0);
      SetFaderNotchParameters();

      positionAssignerControl?.RefreshDisplay();
    }

    int FaderPhysicalPosition
    {
      get { return currentPhysicalPosition; }
      set { currentPhysicalPosition = value; }
    }

    public void AddCalibrationReading(int step)
    {
      if (!InCalibrationMode || !IsValidCalibrationStep(step))
        return;

      // Each reading needs a position event since the previous one; otherwise nothing is stored
      // and an error is logged.
      if (hasNewReading)
      {
        hasNewReading = false;
        var physicalPosition = FaderPhysicalPosition;

        physicalPosition = Math.Min(physicalPosition, MaxFaderPosition);
        physicalPosition = Math.Max(physicalPosition, MinFaderPosition);

        var calibrationStepIndex = GetCalibrationPointIndex(step);

        if (calibrationStepIndex == 0)
        {
          // End readings are pulled inward by the end offset, 10 steps at 4095, so the limits sit
          // just inside the measured travel.
          physicalPosition += minEndOffset;
        }
        else if (calibrationStepIndex == numCalibrationPoints - 1)
        {
          physicalPosition -= maxEndOffset;
        }

        if (calibrationStepIndex == 0)
        {
          // The min point keeps its highest reading and the max point its lowest. With 4095 steps,
          // min readings of 25 and 18 become 35 and 28, and 35 is kept.
          calibrationReadings[calibrationStepIndex] = Math.Max(calibrationReadings[calibrationStepIndex], physicalPosition);
          calibrationReadingCounts[calibrationStepIndex] = 1;
        }
        else if (calibrationStepIndex == numCalibrationPoints - 1)
        {
          calibrationReadings[calibrationStepIndex] = Math.Min(calibrationReadings[calibrationStepIndex], physicalPosition);
          calibrationReadingCounts[calibrationStepIndex] = 1;
        }
        else
        {
          // The first mid reading replaces the nominal seed; later ones are added for
          // EndCalibration to average.
          if (calibrationReadingCounts[calibrationStepIndex] == 0)
            calibrationReadings[calibrationStepIndex] = physicalPosition;
          else
            calibrationReadings[calibrationStepIndex] += physicalPosition;
          calibrationReadingCounts[calibrationStepIndex]++;
        }

        trace.TraceEvent(TraceEventType.Information,
          "Got calibration reading: fader {0}, point {1}, num {2}, setpos {3}, readpos {4}",
          FaderIndex, calibrationStepIndex, calibrationReadingCounts[calibrationStepIndex],
          GetCalibrationPosition(step), physicalPosition);
      }
      else
      {
        trace.TraceEvent(TraceEventType.Error,
          "No new calibration value: step {0}, fader {1}", step, FaderIndex);
      }
    }
  }
}
