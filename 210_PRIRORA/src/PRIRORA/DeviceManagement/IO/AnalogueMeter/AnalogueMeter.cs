/*
 * Sends a tile's analogue meter needle value and backlight brightness as serial messages queued on
 * the tile. Setting MeterValue always sends, setting MeterBrightnessFraction sends only on a
 * change, and Resend sends both under the output's lock. A static 40 ms timer shared by all meters
 * calls each instance's handler, which resends the value only for meters switched to timer resend.
 */
using System;
using System.Diagnostics;
using System.Timers;
using PRIRORA.Severity;
using PRIRORA.TempestSerialProtocol;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Ranges;


namespace PRIRORA.DeviceManagement.IO.AnalogueMeter
{
  public class AnalogueMeter : TileOutput
  {
    static readonly SeverityTraceSource s_trace = new SeverityTraceSource("AnalogueMeter", SourceLevels.Information);

    /// <summary>
    /// Shared by all instances; every constructor adds one more handler to it and enables it.
    /// </summary>
    static readonly Timer s_resendTimer = new Timer(40);

    public const double MaxMeterValue = 220;
    public const int MaxBrightness = 255;
    /// <summary>
    /// Brightness cap outside test mode; in test mode the cap is MaxBrightness.
    /// </summary>
    public const int MaxNormalBrightness = 50;

    double meterValue = 0;
    double brightnessFraction = 0;
    const int ResendIntervalMs = 40;

    bool testMode;
    bool resendValueFromTimer;

    public AnalogueMeter(PriroraDevice tile, int num)
      : base(tile, num)
    {
      s_resendTimer.Elapsed += new ElapsedEventHandler(ResendValueTimerElapsed);
      s_resendTimer.Enabled = true;
    }

    private void ResendValueTimerElapsed(object sender, ElapsedEventArgs args)
    {
      try
      {
        ThreadManager.AddAndSetDebugName("ResendValueTimerElapsed_Elapsed");
        if (resendValueFromTimer)
          ResendMeterValue();
      }
      catch (Exception e)
      {
         // Any exception is logged as a warning rather than propagated from the timer callback.
         s_trace.TraceEvent(TraceEventType.Warning, string.Format("ResendValueTimerElapsed threw exception {0}", e));
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }
    public override void Resend()
    {
      lock (m_lockObject)
      {
        SendMeterValue();
        SendBacklight();
      }
    }

    public void SetTestMode(bool inTestMode)
    {
      testMode = inTestMode;
      SendBacklight();
    }

    public void SetResendMeterValueFromTimer(bool resendFromTimer)
    {
      resendValueFromTimer = resendFromTimer;
    }

    public double MeterBrightnessFraction
    {
      get
      {
        return brightnessFraction;
      }
      set
      {
        lock (m_lockObject)
        {
          // Setting the current fraction again sends nothing.
          if (value != brightnessFraction)
          {
            brightnessFraction = value;
            SendBacklight();
          }
        }
      }
    }

    public double MeterValue
    {
      get
      {
        return meterValue;
      }
      set
      {
        lock (m_lockObject)
        {
          meterValue = value;
          SendMeterValue();
        }
      }
    }

    public void ResendMeterValue()
    {
      SendMeterValue();
    }

    private void SendBacklight()
    {
      // The fraction times the cap, clamped to 0..255 and rounded by Convert.ToByte: 0.5 gives 25
      // normally and 128 in test mode, since 127.5 rounds half to even.
      var maxBrightness = testMode ? MaxBrightness : MaxNormalBrightness;
      byte brightness = Convert.ToByte(
        RangeLimitHelper.RangeLimit(brightnessFraction * maxBrightness, 0, MaxBrightness));

      var txMessage = TxMessage.Allocate((byte)TempestMessageType.AnalogueMeterBacklightControl);
      txMessage.AddByte((byte)m_num);
      txMessage.AddByte(brightness);
      txMessage.End();
      m_tile.QueueForSend(GetMessageKey((byte) TempestMessageType.AnalogueMeterBacklightControl), txMessage, false);
    }

    private void SendMeterValue()
    {
      // Clamps to 0..220 before converting, so out-of-range values cannot overflow the byte; 12.5
      // becomes 12 because Convert.ToByte rounds halves to even.
      byte flags = Convert.ToByte(RangeLimitHelper.RangeLimit(meterValue, 0, MaxMeterValue));

      var txMessage = TxMessage.Allocate((byte)TempestMessageType.AnalogueMeterControl);
      txMessage.AddByte((byte)m_num);
      txMessage.AddByte(flags);
      txMessage.End();
      m_tile.QueueForSend(GetMessageKey((byte) TempestMessageType.AnalogueMeterControl), txMessage, false);
    }
  }
}
