using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.DeviceManagement.IO;
using PRIRORA.DeviceManagement.IO.Leds;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.DeviceManagement.AssignerControls
{
    /// <summary>
    /// Turns raw switch values into events on one SwitchControl per configured mode. pressCount and
    /// releaseCount track the current tap sequence, and three one-shot timers decide which control
    /// gets the press once the pattern is known. Timer callbacks run on thread-pool threads, at the
    /// same time as HandleEvent.
    /// </summary>
    public class PressModesAssignerControlCreator : IHandlesTileInput, IHandlesTileDisconnect, IDisposable
    {
        /// <summary>
        /// When using press-and-hold, this value determines how long to hold before an event occurs
        /// </summary>
        public enum DelayTime : int
        {
            /// <summary>
            /// Values are milliseconds; the constructor casts the chosen value straight into the
            /// press-hold timer's due time, so MediumDelay means a 900 ms hold.
            /// </summary>
            ShortDelay = 600,
            MediumDelay = 900,
            LongDelay = 1200,
        }

        /// <summary>
        /// Which modes of switch operation should we consider
        /// </summary>
        [SuppressMessage("Design", "CA1008:EnumsShouldHaveZeroValue", Justification = "For backwards-compatibility (see SetCtrlSw)"), Flags]
        public enum Modes
        {
            /// <summary>
            /// Because this is zero, HasFlag(Modes.SinglePress) is true for every value, so the
            /// code tests for plain single press with == instead.
            /// </summary>
            SinglePress = 0,    // For backwards-compatibility
            PressHold = 1 << 0,
            DoubleTap = 1 << 1,
            TripleTap = 1 << 2,
            DoubleTapHold = 1 << 3,
        }

        #region General

        /// <summary>
        /// Both tap windows start at the first press. The triple-tap window is 50 ms longer, so
        /// with both running the double-tap callback fires first.
        /// </summary>
        private const int                                                       DoubleTapTimeMs = 500;         // ms
        private const int                                                       TripleTapTimeMs = 550;         // ms
        private static readonly SeverityTraceSource                             trace = new SeverityTraceSource("PressModesAssignerControlCreator");
        private const DelayTime                                                 DefaultPressHoldTime = DelayTime.MediumDelay;

        private readonly SwitchControl                                          pressControl;   // always present, press-hold-, double-tap-, triple-tap-, double-hold-
        private readonly SwitchControl                                          pressHoldControl;    // optionally present, press-hold-
        private readonly SwitchControl                                          doubleTapControl;    // optionally present, press-double-
        private readonly SwitchControl                                          tripleTapControl;    // optionally present, press-triple-
        private readonly SwitchControl                                          doubleHoldControl;    // optionally present, press-double-hold-
        /// <summary>
        /// pressControl is always first. The list drives the Short broadcast on the first press and
        /// the "are the other controls assigned" test.
        /// </summary>
        private readonly List<SwitchControl>                                    allControls = new List<SwitchControl>();       // All of the above in a list for easier access

        private readonly CallbackTimer                                          pressHoldTimer;
        private readonly CallbackTimer                                          doubleTapTimer = new CallbackTimer(DoubleTapTimeMs);
        private readonly CallbackTimer                                          tripleTapTimer = new CallbackTimer(TripleTapTimeMs);

        /// <summary>
        /// One cached instance per event type is shared by every control. releasedEventArgs is also
        /// sent by SwitchControl on disconnect.
        /// </summary>
        private readonly TileSwitchValueEventArgs                               shortEventArgs;
        private readonly TileSwitchValueEventArgs                               pressedEventArgs;
        private readonly TileSwitchValueEventArgs                               releasedEventArgs;

        private readonly object                                                 syncObject = new object();
        private bool                                                            isPressed;                // Are we pressed?
        private readonly Modes                                                  modes;                   // Control modes
        private int                                                             pressCount;                   // # presses since current press/hold period began
        private int                                                             releaseCount;                   // # releases since current press/hold period began

        private readonly List<IDisplayer>                                       displayers = new List<IDisplayer>();        // Things to deal with prepare/display

        #endregion

        #region PushSwitch events

        /// <summary>
        /// Each optional mode adds a control named after name with a suffix (.PH, .DT, .TT, .DTH),
        /// and every control is registered with the tile.
        /// </summary>
        public PressModesAssignerControlCreator(PriroraDevice tile, string name, AssignerRegularity regularity, Int32 regular, int index, IReportsTileInput pushSwitch, TileLed tileLed, Modes ctrlModes = Modes.SinglePress, LedAssignerOutputHandler.Flags flags = LedAssignerOutputHandler.Flags.None, DelayTime pressHoldTime = DefaultPressHoldTime, IDisplayer externalDisplayControl = null)
        {
            // Subscribe to events
            pushSwitch.SetTileInputHandler(this);

            // Create output control for led, if it exists (some subclasses don't have one)
            if (tileLed != null)
            {
                displayers.Add(new LedAssignerOutputHandler(tileLed, flags));
            }

            // Create optional external display control (such as screens, for example)
            if (externalDisplayControl != null)
            {
                displayers.Add(externalDisplayControl);
            }

            // Create cached tile switch value eventargs objects
            shortEventArgs = new TileSwitchValueEventArgs(SwitchEventType.PrePress, tile.TileId);
            pressedEventArgs = new TileSwitchValueEventArgs(SwitchEventType.Press, tile.TileId);
            releasedEventArgs = new TileSwitchValueEventArgs(SwitchEventType.Release, tile.TileId);

            // Create a control and output object for short press, always present
            pressControl = new SwitchControl(name, regularity, regular, index, this);
            allControls.Add(pressControl);
            tile.AddControl(pressControl);

            // Set the current control pointer, for now
            currentControl = pressControl;

            // Save values
            modes = ctrlModes;
            // Every press-hold wait uses this due time, including the second-press wait for
            // double-tap-hold.
            pressHoldTimer = new CallbackTimer((int)pressHoldTime);

            // Create a control and output object for press and hold, if requested
            if (modes.HasFlag(Modes.PressHold))
            {
                pressHoldControl = new SwitchControl(name + ".PH", regularity, regular, index, this);
                allControls.Add(pressHoldControl);
                tile.AddControl(pressHoldControl);
                // NOTE: don't change the currentControl pointer here, as we don't want to register the pressHoldControl in such cases
            }

            // Create a control and output object for double tap, if requested
            if (modes.HasFlag(Modes.DoubleTap))
            {
                doubleTapControl = new SwitchControl(name + ".DT", regularity, regular, index, this);
                allControls.Add(doubleTapControl);
                tile.AddControl(doubleTapControl);
                // NOTE: don't change the currentControl pointer here, as we don't want to register the doubleTapControl in such cases
            }

            // Create a control and output object for triple tap, if requested
            if (modes.HasFlag(Modes.TripleTap))
            {
                tripleTapControl = new SwitchControl(name + ".TT", regularity, regular, index, this);
                allControls.Add(tripleTapControl);
                tile.AddControl(tripleTapControl);
                // NOTE: don't change the currentControl pointer here, as we don't want to register the tripleTapControl in such cases
            }

            // Create a control and output object for double tap hold, if requested
            if (modes.HasFlag(Modes.DoubleTapHold))
            {
                doubleHoldControl = new SwitchControl(name + ".DTH", regularity, regular, index, this);
                allControls.Add(doubleHoldControl);
                tile.AddControl(doubleHoldControl);
                // NOTE: don't change the currentControl pointer here, as we don't want to register the doubleHoldControl in such cases
            }
        }

        /// <summary>
        /// Set an extra input handler for receiving the "state" of the switch (as opposed to "events")
        /// At the moment, only used in LED driver control
        /// </summary>
        /// <param name="extraInputHandler"></param>
        public void SetExtraParallelInputHandler(IHandlesTileSwitchState extraInputHandler)
        {
            this.extraInputHandler = extraInputHandler;
        }
        #endregion 

        #region Implementation

        /// <summary>
        /// True when no optional control has valid input or output. With no optional controls, All
        /// over an empty sequence returns true, so the button acts as a plain press.
        /// </summary>
        private bool OtherControlsUnassigned()
        {
            return allControls.Where(IsNotPressControl).All(control => !control.IsInputValid && !control.IsOutputValid);
        }

        /// <summary>
        /// Handler for parent "disconnection items"
        /// </summary>
        public void HandleTileDisconnect()
        {
            // Feeds a synthetic release so a press never stays latched after the tile goes away.
            // Only done while pressed, so an idle button sends nothing.
            if(isPressed)
            {          
                trace.TraceEvent(TraceEventType.Error, 0, "HandleTileDisconnect: Passing in release on disconnect.");
                ((IHandlesTileInput)this).HandleEvent(0); 
            }
        }

        /// <summary>
        /// Handler for parent "SwitchEvent-likes"
        /// </summary>
        /// <param name="value">Non-zero means pressed</param>
        void IHandlesTileInput.HandleEvent(int value)
        {
            // The extra handler sees every raw value first, including the synthetic 0 sent on
            // disconnect.
            if (extraInputHandler != null)
            {
                // Notify inheriting classes
                extraInputHandler.HandleSwitchState(value);
            }

          lock (syncObject)
          {
          // Only positive values count as presses; zero and negative values take the release path.
          if (value > 0)
          {
            // Press event
            isPressed = true;

            // If this is the first press
            if (pressCount == 0)
            {
              // Release all outputs to PipeOutputHandlers (press a button on all pipe modules)
              allControls.ForEach(SendShort);
            }

            // If we're SinglePress, just output lead from start
            if (modes == Modes.SinglePress)
            {         
              // A plain single press skips all counting and timers; the release path sends the
              // matching release.
              SendPress(pressControl);
            }
            else
            {
              // If this is the last button configured
              if (OtherControlsUnassigned())
              {
                // ResetState must come before SendPress. ResetState clears activeControl, and
                // SendRelease does nothing without one, so the other order would lose the later
                // release.
                ResetState();
                SendPress(pressControl);         // Send press if we're completing a sequence
                // The next release takes the short path below. A further press while this is set
                // still enters this branch, because nothing else is assigned.
                sequenceCompleted = true;           // handle release when it happens (only keeps first event if multiple)
              }
              else
              {
                // Not the last configured button
                pressCount++;   // Keep count of button presses

                // Fire-up ("pre-out") any defined timers...
                switch (pressCount)
                {
                  // Only the first press of a sequence starts the timers. The double-tap timer
                  // also runs for DoubleTapHold, but its callback acts only when triple tap is not
                  // configured.
                  case 1:     // Fire-up all possible timers on first press

                    // Timer for PressHold, if applicable
                    if (modes.HasFlag(Modes.PressHold))
                    {
                      pressHoldTimer.Start(PressHoldTimerCallback);
                    }

                    // Timer for DoubleTap, if applicable
                    if (modes.HasFlag(Modes.DoubleTap) || modes.HasFlag(Modes.DoubleTapHold))
                    {
                      doubleTapTimer.Start(DoubleTapTimerCallback);
                    }

                    // Timer for TripleTap, if applicable
                    if (modes.HasFlag(Modes.TripleTap))
                    {
                      tripleTapTimer.Start(TripleTapTimerCallback);
                    }

                    break;      // Fire-up all possible timers on first press

                  // With exactly DoubleTap, or PressHold|DoubleTap, no longer pattern is possible,
                  // so the second press decides at once and cancels the pending timers.
                  case 2:     // Fire-up other timers possible on second press and up

                    // Second press... in modes other than DT, press now (other modes will press when the outer timer expires)
                    if (modes == Modes.DoubleTap || modes == (Modes.PressHold | Modes.DoubleTap))
                    {
                      SendPress(doubleTapControl);
                      StopTimers();
                    }

                    // Timer for DoubleTapHold, if applicable
                    if (modes.HasFlag(Modes.DoubleTapHold))
                    {
                      // Start disposes the pending first-press timer, so the PressHold callback is
                      // replaced by the double-press-hold callback with a fresh full delay.
                      pressHoldTimer.Start(DoublePressHoldTimerCallback);
                    }

                    break;      // Fire-up other timers possible on second press and up

                  case 3:     // Handle presses out of order

                    // Timer for TripleTap, if applicable
                    if (modes.HasFlag(Modes.TripleTap))
                    {
                      // The triple-tap control is pressed at once on the third press; the
                      // remaining timers are left running.
                      SendPress(tripleTapControl);          // Always process (for now)
                    }

                    break;      // Handle presses out of order

                  default:      // Handle presses out of order
                    // A fourth press clears the counts, activeControl and all timers without
                    // sending a release.
                    ResetState();                // Presses not in a configured combination reset to initial state
                    break;      // Handle presses out of order
                }
              }
            }
          }
          else
          {
            // Release event...
            isPressed = false;
            if (modes == Modes.SinglePress)
            {         // If we're SinglePress, just output release from start
              SendRelease(true);
            }
            else if (sequenceCompleted)
            {       // If we fired off this group already on release...
              // ... just send the release and partial completion state
              SendRelease(true);
              sequenceCompleted = false;
            }
            else
            {
              // Handle the release as the end of a press-and-hold region
              releaseCount = Math.Min(pressCount, releaseCount + 1);   // Keep track of ordering, but allow the user to sluggishly remove their fingers

              // Iff we're active
              switch (releaseCount)
              {
                // releaseCount was capped at pressCount above. For example, one press followed by
                // two releases still gives 1 here, so a sluggish extra release does not fall into
                // the reset branch.
                case 1:
                  // With PressHold alone, a release before the hold delay runs out is a short
                  // press. IsRunning stays true until a callback or StopTimers stops the timer.
                  if (modes == Modes.PressHold && pressHoldTimer.IsRunning)
                  {
                    SendPress(pressControl);
                    StopTimers();
                  }
                  break;
                case 2:
                  // If we're releasing our second button
                  lock (syncObject)
                  {
                    // A null activeControl means no timer callback has pressed anything yet in
                    // this sequence. The lock orders this check against those callbacks.
                    if (modes.HasFlag(Modes.DoubleTapHold) && activeControl == null && !modes.HasFlag(Modes.TripleTap))  // Short-term hack for allowing triple tap to confuse things
                    {
                      if (modes.HasFlag(Modes.DoubleTap))
                      {
                        SendPress(doubleTapControl);              // Handle only off in double-tap-hold
                        StopTimers();
                      }
                      else
                      {
                        // Without a double-tap control, a double tap is shown as press, release,
                        // press on the main control. SendRelease(false) keeps the counts and
                        // activeControl so the sequence continues.
                        SendPress(pressControl);              // Handle as-if-on in double-tap-hold 
                        SendRelease(false);
                        SendPress(pressControl);
                        StopTimers();
                      }
                    }
                  }
                  break;
                default:
                  // A third release ends the triple-tap control, if one is pressed, before the
                  // reset.
                  SendRelease(false);
                  ResetState();                  // Multiple releases not in a configured combination reset to initial state
                  return;
              }

              // Signal the end of this "press" event
              SendRelease(true);
            }
          }
          }
        }

        /// <summary>
        /// Check whether the control with the passed-in unique Id is one that we hold
        /// </summary>
        private bool IsCurrentControl(SwitchControl control)
        {
            // Only the control currently shown drives the LED or screen. When the main press
            // control is unassigned, the press-hold control is treated as current, so its
            // assignment still shows.
            if (ReferenceEquals(control, currentControl))
            {
                return true;            
            }

            if (ReferenceEquals(control, pressHoldControl) && ReferenceEquals(currentControl, pressControl))
            {
                // Since press hold is not active if we're in press, we have to handle it specially
                if (!currentControl.IsOutputValid && !currentControl.IsInputValid)
                {
                    return true;
                }
            }

            // Not (one of) our controls
            return false;
        }

        private void HandlePrepare(SwitchControl control, PrepareEventArgs e)
        {
            if (IsCurrentControl(control))
            {
                foreach (var i in displayers)
                {
                    i.RequestPrepare(e);
                }
            }

            // An unassigned press control would leave the display blank, so the press-hold control
            // replays its own last prepare and display instead.
            if (pressHoldControl != null && ReferenceEquals(control, pressControl) && !control.IsOutputValid && !control.IsInputValid)
            {
                // We're in the press state and the switch is unconfigured or in incorrect config... we have to trigger the press hold switch open
                pressHoldControl.Refresh();
            }
        }

        private void HandleDisplay(SwitchControl control, ValueEventArgs e)
        {
            if (IsCurrentControl(control))
            {
                // Values are shown only while the control's last prepare reported valid output.
                if (control.IsOutputValid)
                {
                    foreach (var p in displayers)
                    {
                        p.RequestDisplayValue(e);
                    }
                }
            }
        }
        #endregion

        #region Timer callbacks

        private void PressHoldTimerCallback(object state)
        {
          try
          {
            ThreadManager.AddAndSetDebugName(nameof(PressHoldTimerCallback));
            lock (syncObject)
            {
              // Skips the hold action if a press was already sent in this sequence, so it is never
              // sent twice.
              if (activeControl == null)
              {            // Only for inaction (avoid repeat actions)
                // One press and no release means the button is still held when the delay runs out.
                // In any other state the main control gets the press.
                if (pressCount == 1 && releaseCount == 0 && modes.HasFlag(Modes.PressHold))
                {
                  // Only PressHold pressed, might be a valid configuration
                  SendPress(pressHoldControl);
                }
                else
                {
                  // Not PressHold only or we're releasing, just show a press and release
                  SendPress(pressControl);
                }

                // If releasing, we have to output release now
                if (pressCount == releaseCount)
                {
                  // Every press was already released, so the press just sent must be closed now.
                  SendRelease(true);
                }
              }
            }

            // Bail out of external timer
            pressHoldTimer.Stop();
          }
          catch (Exception e)
          {
            trace.TraceEvent(TraceEventType.Error, 0, "PressHoldTimerCallback: Failed with {0}", e);
            // Logged and swallowed unless the process is configured to terminate; an exception
            // escaping a thread-pool timer callback would end the process.
            if (ProcessUtil.UnhandledExceptionsTerminateProcess)
            {
              throw;
            }
          }
          finally
          {
            ThreadManager.ClearDebugName();
          }
        }

        private void DoublePressHoldTimerCallback(object state)
        {
          try
          {
            ThreadManager.AddAndSetDebugName(nameof(DoublePressHoldTimerCallback));
            lock (syncObject)
            {
            switch (pressCount)
            {
              case 1:     // If only a single press
                SendPress(pressControl);           // Press control (we always output this (at least for now...))
                break;
              case 2:     // If this only happens in DoubleTapHold (and we're in the state to do it...)
                // Two presses with only one release means the second press is still held, which is
                // double-tap-hold.
                if (releaseCount == 1 && modes.HasFlag(Modes.DoubleTapHold))
                {
                  SendPress(doubleHoldControl);
                }
                else if (modes.HasFlag(Modes.DoubleTap))
                {
                  SendPress(doubleTapControl);
                }
                else
                {
                  SendPress(pressControl);
                  SendRelease(false);
                  SendPress(pressControl);
                }
                break;
            }

            // Release our current control
            if (pressCount == releaseCount)
            {
              // All fingers are up, so the press just sent is released and the sequence ends;
              // SendRelease(true) then stops every timer.
              SendRelease(true);
            }
            else
            {
              // Bail out of timer
              pressHoldTimer.Stop();
            }
            }
          }
          catch (Exception e)
          {
            trace.TraceEvent(TraceEventType.Error, 0, "DoublePressHoldTimerCallback: Failed with {0}", e);
            if (ProcessUtil.UnhandledExceptionsTerminateProcess)
            {
              throw;
            }
          }
          finally
          {
            ThreadManager.ClearDebugName();
          }
        }

        private void DoubleTapTimerCallback(object state)
        {
          try
          {
            ThreadManager.AddAndSetDebugName(nameof(DoubleTapTimerCallback));
            lock (syncObject)
            {
            // Only handle if the external timer has expired (or single press)
            // NOTE: triple-tap could already be complete...
            if (!modes.HasFlag(Modes.TripleTap) && pressCount == 1)
            {
              // Don't handle in two cases:
              // - We're in a press-hold config and this is the second press (the first press in the sequence, whether single or multiple, should already have been handled)
              // - We're releasing (the first press in the sequence was already handled)
              if (!modes.HasFlag(Modes.PressHold) || releaseCount == 1)
              {
                // The double-tap window ran out after a single press. With PressHold configured,
                // the hold timer owns the still-held case, so this sends only once the button was
                // released.
                SendPress(pressControl);

                // If we're releasing we have to output release now
                if (releaseCount == 1)
                {
                  SendRelease(true);
                }
              }
            }

            // Bail out of timer
            doubleTapTimer.Stop();
            }
          }
          catch (Exception e)
          {
            trace.TraceEvent(TraceEventType.Error, 0, "DoubleTapTimerCallback: Failed with {0}", e);
            if (ProcessUtil.UnhandledExceptionsTerminateProcess)
            {
              throw;
            }
          }
          finally
          {
            ThreadManager.ClearDebugName();
          }
        }

        private void TripleTapTimerCallback(object state)
        {
          try
          {
            ThreadManager.AddAndSetDebugName(nameof(TripleTapTimerCallback));
            lock (syncObject)
            {
            switch (pressCount)
            {
              case 1:     // If only a single press (so far)...
                // Only send if we're doing press-hold AND press-hold has timed out OR if we're releasing, the whole thing was a quick press
                // If we're doing only triple-tap from single press, we already output a press, so don't do it again
                // NOTE: do it this way for readability
                if (!(modes.HasFlag(Modes.PressHold) && pressHoldTimer.IsRunning && releaseCount != 1))     // If dealing with press-hold... OR
                {
                  SendPress(pressControl);         // Press control (we always output this (at least for now...))
                }
                break;
              case 2:     // If this only happens in <PressHold>?<DoubleTap|DoubleTapHold>

                // Special handling of a couple of cases
                // - Not press-hold-double-tap-hold
                // - Press-hold-double-tap-hold and second press released
                if (!(modes.HasFlag(Modes.DoubleTapHold) && releaseCount != pressCount))
                {
                  // For <>-double-tap we press now
                  if (modes.HasFlag(Modes.DoubleTap))
                  {
                    // Second press with DoubleTap configured: the double-tap control wins once the
                    // triple-tap window closes.
                    SendPress(doubleTapControl);
                  }
                  else
                  {
                    // For <>-<>-double-tap-hold we stop the timer to prevent further input
                    if (modes.HasFlag(Modes.PressHold))
                    {
                      pressHoldTimer.Stop();
                    }
                  }
                }

                // For <>-(double-tap-hold) we handle things in the second callback
                // For <>-<>-double-tap-hold we have stopped the timer to prevent further input
                // For press-hold-double-tap we press now
                if (!modes.HasFlag(Modes.DoubleTap))
                {
                  // Not <>-double-tap
                  if (!(modes.HasFlag(Modes.DoubleTapHold) && releaseCount < pressCount))     // If we're handling it in the second callback already
                  {         // Not in DoubleTapHold or we haven't released all buttons
                    // With neither DoubleTap nor a pending double-tap-hold, two taps are shown as
                    // press, release, press on the main control.
                    SendPress(pressControl);
                    SendRelease(false);
                    SendPress(pressControl);
                  }
                }

                break;
            }

            // Release our current control
            if (pressCount == releaseCount)
            {
              SendRelease(true);
            }

            // Bail out of timer
            tripleTapTimer.Stop();
            }
          }
          catch (Exception e)
          {
            trace.TraceEvent(TraceEventType.Error, 0, "TripleTapTimerCallback: Failed with {0}", e);
            if (ProcessUtil.UnhandledExceptionsTerminateProcess)
            {
              throw;
            }
          }
          finally
          {
            ThreadManager.ClearDebugName();
          }
        }
        #endregion

        #region State change message senders

        /// <summary>
        /// Sent under the lock so timer callbacks cannot interleave with the Short broadcast.
        /// </summary>
        private void SendShort(SwitchControl control)
        {
            lock(syncObject)
            {
                control.Send(shortEventArgs);
            }
        }

        private SwitchControl activeControl;
        private SwitchControl currentControl;
        private IHandlesTileSwitchState extraInputHandler;
        private bool sequenceCompleted;

        /// <summary>
        /// The pressed control also becomes the displayed one. Refresh replays its last prepare and
        /// display before the press event.
        /// </summary>
        private void SendPress(SwitchControl control)
        {
            lock(syncObject)
            {
                activeControl = control;
                currentControl = activeControl;
                activeControl.Refresh();
                activeControl.Send(pressedEventArgs);
            }
        }

        /// <summary>
        /// Does nothing when no press is active, so extra releases are harmless. Pass false to
        /// release without clearing the counts and timers.
        /// </summary>
        private void SendRelease(bool endSequence = true)
        {
            lock(syncObject)
            {
                if (activeControl != null)
                {
                    activeControl.Send(releasedEventArgs);
                    // Once a secondary control is released, the display returns to the main press
                    // control.
                    if (!ReferenceEquals(activeControl, pressControl))
                    {
                        currentControl = pressControl;
                        pressControl.Refresh();
                    }

                    if (endSequence)
                    {
                        ResetState();                    // End the set of button presses
                    }
                }
            }
        }

        /// <summary>
        /// The counts and activeControl are cleared under the lock.
        /// </summary>
        private void ResetState()
        {
            lock (syncObject)
            {
                pressCount = 0;
                releaseCount = 0;
                activeControl = null;
            }
            StopTimers();
        }

        /// <summary>
        /// Stopping disposes the timer, but a callback already dispatched to a thread-pool thread
        /// can still run afterwards.
        /// </summary>
        private void StopTimers()
        {
            pressHoldTimer.Stop();
            doubleTapTimer.Stop();
            tripleTapTimer.Stop();
        }
        #endregion

        #region Disposal

        protected virtual void Dispose(bool canDisposeManagedResources)
        {
            if (canDisposeManagedResources)
            {
                pressHoldTimer.Dispose();
                doubleTapTimer.Dispose();
                tripleTapTimer.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Inner classes

        private bool IsNotPressControl(SwitchControl control)
        {
            return !ReferenceEquals(control, pressControl);
        }

        private class SwitchControl : AssignerControl
        {
            private readonly PressModesAssignerControlCreator owner;

            private PrepareEventArgs lastPrepare;
            private ValueEventArgs lastDisplay;
            public SwitchControl(string name, AssignerRegularity asstype, int regular, int index, PressModesAssignerControlCreator owner)
                : base(name, asstype, regular, index)
            {
                this.owner = owner;
            }

            public bool IsInputValid
            {
                // Before any Prepare, the control counts as having neither valid input nor output.
                get { return !ReferenceEquals(lastPrepare, null) && lastPrepare.InputValid == InputValidity.InputValid; }
            }

            public bool IsOutputValid
            {
                get { return !ReferenceEquals(lastPrepare, null) && lastPrepare.OutputValid == OutputValidity.OutputValid; }
            }

            public override void Prepare(PrepareEventArgs e)
            {
                lastPrepare = e;
                // A new prepare makes the old value stale, so Refresh will not replay it.
                lastDisplay = null;   // Clear out the last display event (PRIRORA.Pipes.Dev uses implied only prepare)

                owner.HandlePrepare(this, e);
            }

            public override void Display(ValueEventArgs e)
            {
                lastDisplay = e;

                owner.HandleDisplay(this, e);
            }

            public void Refresh()
            {
                owner.HandlePrepare(this, lastPrepare);
                owner.HandleDisplay(this, lastDisplay);
            }

            private bool pressSent;
            public override void Send(ValueEventArgs e)
            {
                if (e is SwitchValueEventArgs switchEventArgs)
                {
                    // Tracks whether the last event left the switch down: Pressed and Short set
                    // it, Released clears it.
                    pressSent = switchEventArgs.SwitchValue == SwitchEventType.Press || switchEventArgs.SwitchValue == SwitchEventType.PrePress;
                }

                base.Send(e);
            }

            protected override void ProcessDisconnection()
            {
                // Only a control that is still down gets the synthetic release on disconnect.
                if (pressSent)
                {
                    // Send a "quick release" only if a press was sent
                    Send(owner.releasedEventArgs);
                }
            }
        }   // SwitchControl

        private class CallbackTimer : IDisposable
        {
            private readonly int dueTime;
            private Timer timer;
            private bool isRunning;

            public CallbackTimer(int dueTime)
            {
                this.dueTime = dueTime;
                IsRunning = false;
            }

            /// <summary>
            /// Replaces any pending timer and fires once after dueTime.
            /// </summary>
            public void Start(TimerCallback callback)
            {
                timer?.Dispose();
                timer = new Timer(callback, null, this.dueTime, Timeout.Infinite);
                // IsRunning is not cleared when the callback fires; it goes false only through
                // Stop, which is why every callback stops its own timer.
                IsRunning = true;
            }

            public void Stop()
            {
                timer?.Dispose();
                IsRunning = false;
            }

            public bool IsRunning { get => isRunning; private set => isRunning = value; }

            protected virtual void Dispose(bool disposing)
            {
                if (disposing)
                {
                    timer?.Dispose();
                }
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }
        #endregion
    }
}
