using System;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.DeviceManagement.AssignerControls;
using PRIRORA.DeviceManagement.IO.Leds;

namespace PRIRORA.DeviceManagement
{
  /// <summary>
  /// Handles values received for RGB LED-based assigned controls.
  /// </summary>
  public class RgbLedAssignerOutputHandler : IDisplayer
  {
    #region Flags Enum
    /// <summary>
    /// Bit flags, so DisableBacklight and IgnoreDisplayUpdates can be combined; None (zero) leaves
    /// the LED fully driven by assigner values.
    /// </summary>
    [Flags]
    public enum Flags
    {
      None = 0,
      DisableBacklight = 1,
      IgnoreDisplayUpdates = 2
    }
    #endregion

    private readonly RgbLed m_RgbLed;
    private OutputValidity m_LastOutputValidity = OutputValidity.OutputInvalid;
    private InputValidity m_LastInputValidity = InputValidity.InputInvalid;
    private LedColourType m_BaseColour;
    private ValueEventArgs m_LastDisplayValueEventArgs;
    private readonly bool m_BacklightDisabled;
    private readonly bool m_DoNotUpdateAssignerValues;
    private bool m_CurrentlyLocked;
    private bool m_InTestMode;
    private bool m_AssignerMenuActive;
    private bool m_DisplayDisabled;

    /// <summary>
    /// Initializes a new instance of the <see cref="RgbLedAssignerOutputHandler" /> class.
    /// </summary>
    /// <param name="rgbLed">The <see cref="RgbLed" /> object that is associated with the assigner.</param>
    /// <param name="flags">Flags controlling how the assigner control behaves.</param>
    public RgbLedAssignerOutputHandler(RgbLed rgbLed, Flags flags = Flags.None)
    {
      // The configured backlight-disabled state also seeds the live display-disabled state, which
      // lock and test mode later override and restore from.
      m_BacklightDisabled = m_DisplayDisabled =
        flags.HasFlag(Flags.DisableBacklight);

      // IgnoreDisplayUpdates starts the handler with the assigner menu treated as active, so
      // HandleDisplay leaves colours untouched for valid values until test mode clears it.
      m_DoNotUpdateAssignerValues = m_AssignerMenuActive =
        flags.HasFlag(Flags.IgnoreDisplayUpdates);

      m_RgbLed = rgbLed;
      // Registers this handler back on the LED, so each RgbLed is expected to have only one
      // handler.
      rgbLed.AssignerOutputHandler = this;
      // The subscription is never removed here, so the device manager's event keeps this handler
      // alive for as long as it lives.
      PriroraDeviceManager.BacklightColourChanged += OnBacklightColourChanged;
    }

    #region IDisplayer

    /// <inheritdoc />
    void IDisplayer.RequestPrepare(PrepareEventArgs e)
    {
      HandlePrepare(e);
    }

    /// <inheritdoc />
    void IDisplayer.RequestDisplayValue(ValueEventArgs e)
    {
      HandleDisplay(e);
    }

    #endregion

    /// <summary>
    /// Gets or sets a value indicating whether this is currently locked.
    /// </summary>
    /// <value>
    /// <c>true</c> if this is currently locked; otherwise, <c>false</c>.
    /// </value>
    public bool InLockMode
    {
      get
      {
        return m_CurrentlyLocked;
      }
      set
      {
        m_CurrentlyLocked = value;
        // Unlocking only re-enables the display if the backlight was not disabled by flags.
        m_DisplayDisabled = value || m_BacklightDisabled;
        // Redraw straight away with the last value so the lock change shows without waiting for
        // new data; nothing is redrawn after a prepare clears the cached value.
        if (m_LastDisplayValueEventArgs != null)
        {
          HandleDisplay(m_LastDisplayValueEventArgs);
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="RgbLedAssignerOutputHandler" /> is in test mode.
    /// </summary>
    /// <value>
    /// <c>true</c> if in test mode; otherwise, <c>false</c>.
    /// </value>
    public bool InTestMode
    {
      get
      {
        return m_InTestMode;
      }
      set
      {
        // Unlike InLockMode, changing test mode does not redraw; the new state applies from the
        // next prepare or display.
        m_InTestMode = value;
        if (value)
        { // Activate if entering test mode
          m_DisplayDisabled = true;
          m_AssignerMenuActive = false;
        }
        else
        { // Otherwise, revert to regular settings if leaving test mode
          // Leaving test mode restores the flag-based settings and discards any lock-driven
          // disabling.
          m_DisplayDisabled = m_BacklightDisabled;
          m_AssignerMenuActive = m_DoNotUpdateAssignerValues;
        }
      }
    }

    /// <summary>
    /// Handles a change in the background (backlight) colour selection.
    /// </summary>
    /// <param name="sender">The object causing the event.</param>
    /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
    void OnBacklightColourChanged(object sender, EventArgs e)
    {
      // A backlight change only matters once a value has been shown, because the fallback and alt
      // colours use the backlight.
      if (m_LastDisplayValueEventArgs != null)
      {
        HandleDisplay(m_LastDisplayValueEventArgs);
      }
    }

    /// <summary>
    /// Handles a prepare request.
    /// </summary>
    /// <param name="e">The <see cref="PrepareEventArgs" /> instance containing the event data.</param>
    public void HandlePrepare(PrepareEventArgs e)
    {
      if (e == null)
      {
        return;
      }

      var l_RgbLed = m_RgbLed;

      // Validity and base colour are cached because HandleDisplay decides on them and not on its
      // own arguments.
      m_LastOutputValidity = e.OutputValid;
      m_LastInputValidity = e.InputValid;
      m_BaseColour = e.BaseColour;

      // If the data is invalid or the display is disabled, turn the LED off
      if (m_LastInputValidity != InputValidity.InputValid || m_DisplayDisabled)
      {
        l_RgbLed.LedValue = 0;
        l_RgbLed.MainColour = RgbLedColours.ToTileRgb(LedColourType.NotSet);
      }
      else
      {
        l_RgbLed.MainColour = PriroraDeviceManager.BacklightColourRgb;
        // The LED is always "on" (except when invalid) when ready to display
        // the value from the assigner.
        l_RgbLed.LedValue = 1;
      }

      // A prepare starts a new assignment, so the old value must not be replayed by a lock change
      // or a backlight event.
      m_LastDisplayValueEventArgs = null;
    }

    /// <summary>
    /// Handles a display request.
    /// </summary>
    /// <param name="e">The <see cref="ValueEventArgs" /> instance containing the event data.</param>
    public void HandleDisplay(ValueEventArgs e)
    {
      // Arguments of any other type are ignored and do not replace the cached value.
      if (e is LedValueEventArgs t_LedValueEventArgs)
      {
        m_LastDisplayValueEventArgs = e;

        var l_RgbLed = m_RgbLed;

        // Satellite status is handled like invalid output: the LED falls back to backlight or off.
        if (m_LastOutputValidity == OutputValidity.OutputValid && t_LedValueEventArgs.LedStatus != LedStatus.NotSet)
        {
          // With the assigner menu active, valid values leave the LED exactly as it was.
          if (m_AssignerMenuActive == false)
          {
            // Black on black is shown as cyan
            LedColourType l_displayColour =
              (t_LedValueEventArgs.MainColour == LedColourType.NotSet) && (m_BaseColour == LedColourType.NotSet) ?
              LedColourType.Cyan : LedColour.GetDisplayColour(t_LedValueEventArgs.MainColour, m_BaseColour);

            l_RgbLed.MainColour = RgbLedColours.ToTileRgb(l_displayColour);

            // A black alt colour falls back to the backlight only while the display is enabled;
            // when disabled, black is shown as given.
            if (t_LedValueEventArgs.AltColour == LedColourType.NotSet && m_DisplayDisabled == false)
            {
              // Use the background colour for the alt LEDs
              l_RgbLed.AltColour = PriroraDeviceManager.BacklightColourRgb;
            }
            else
            {
              // Otherwise, display them as specified!
              l_RgbLed.AltColour = RgbLedColours.ToTileRgb(t_LedValueEventArgs.AltColour);
            }

            l_RgbLed.SetLedValueFromLedStatus(t_LedValueEventArgs.LedStatus);
          }
        }
        else
        {
          // If the data is invalid or the display is disabled, turn the LED off
          if (m_LastInputValidity != InputValidity.InputValid || m_DisplayDisabled)
          {
            l_RgbLed.LedValue = 0;
            l_RgbLed.MainColour = RgbLedColours.ToTileRgb(LedColourType.NotSet);
          }
          else
          {
            l_RgbLed.MainColour = PriroraDeviceManager.BacklightColourRgb;
            // The LED is always "on" (except when invalid) when ready to display
            // the value from the assigner.
            l_RgbLed.LedValue = 1;
          }
        }
      }
    }
  }
}
