/*
 * Binds a motorized fader to an assigner channel. Prepare caches the channel setup and builds a
 * law between fader travel and real values. Display moves the fader to incoming values and queues
 * legend updates. HandlePositionEvent turns user moves into sent values. Touches are forwarded as
 * touch on or off. After a disconnection while touched, outgoing moves stay blocked until the
 * fader has been released for c_debounceTouchDelayMs; a timer then clears the block and redisplays
 * the last value.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.DisplayUtils.Laws;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.USBTiles
	{
	public class FaderPositionAssignerControl : AssignerControl, IDisposable
		{
		private static readonly SeverityTraceSource sm_logger = new SeverityTraceSource("FaderPositionAssignerControl");

		private const int c_debounceTouchDelayMs = 500;

		#region members
		private readonly FaderController m_controller;

		private readonly List<RgbLedAssignerOutputHandler> m_ledRegistry = new List<RgbLedAssignerOutputHandler>();
		private readonly List<IDisplaysLegend> m_displayLegend;
		private readonly object m_inputControlSync = new object();
		private readonly object m_touchSync = new object();
		private readonly ValueDisplayStringGenerator m_colors;
		private readonly Timer m_touchedTimer;

		private ILaw m_transferCurve;
		private double m_lowerLimit;
		private PrepareEventArgs m_cachedPrepareEventArgs;
		private ValueEventArgs m_prepareValues;

		private bool m_isTouched;
		/// <summary>
		/// Set by ProcessDisconnection while touched; while true, position events are dropped until
		/// a debounced release clears it.
		/// </summary>
		private bool m_needTouchedRelease;
		/// <summary>
		/// Lets a re-touch cancel a timer callback that is already queued, since stopping the timer
		/// cannot recall one that has started.
		/// </summary>
		private bool m_fireTimerCallback;

		private static readonly LedValueEventArgs s_highValue = LedValueEventArgs.On;		// max output intensity of an RGB LED
		#endregion

		public FaderPositionAssignerControl(string name, AssignerRegularity regularity, int regular, int index, FaderController faderController, List<RgbLed> rgbLed = null, List<IDisplaysLegend> bitmapDisplay = null) :
			base(name, regularity, regular, index)
			{
			if (rgbLed != null)
				{
				foreach (RgbLed led in rgbLed)
					m_ledRegistry.Add(new RgbLedAssignerOutputHandler(led, RgbLedAssignerOutputHandler.Flags.None));
				}

			m_controller = faderController;
			m_controller.FaderPositionAssignerControl = this;

			m_displayLegend = bitmapDisplay;
			m_colors = new ValueDisplayStringGenerator(this, false);

			// Created without a due time, so it stays idle until HandleTouchEvent arms it.
			m_touchedTimer = new Timer(TouchedTimerCallback);
			}

		public override void Prepare(PrepareEventArgs e)
			{
				if (m_ledRegistry != null)
				{
					foreach (RgbLedAssignerOutputHandler led in m_ledRegistry)
					{
						led.HandlePrepare(e);
						led.HandleDisplay(s_highValue);
					}
				}
			
			// Forgets the last displayed value, so a later timer callback has nothing to redisplay
			// until Display runs again.
			m_prepareValues = null;

			// Clones only when the args differ, so repeated equal prepares keep the cached
			// instance.
			if (!e.Equals(m_cachedPrepareEventArgs))	// if new args, cache it
				m_cachedPrepareEventArgs = (PrepareEventArgs)e.Clone();

			var realPrepareEventArgs = m_cachedPrepareEventArgs as RealPrepareEventArgs;
			if (realPrepareEventArgs != null)
				{
				// Maps the fader range MinFaderPosition..MaxFaderPosition onto the prepared real
				// range, with 0.25 as the default law parameter.
				m_transferCurve = LawBuilder.MakeMeALaw(realPrepareEventArgs, FaderController.MaxFaderPosition, FaderController.MinFaderPosition, /*defaultParameter*/0.25);
				m_lowerLimit = realPrepareEventArgs.TravelMin;
				}
			else
				m_transferCurve = null;

			// Parks the fader at its minimum when the output is invalid or the args are not
			// real-valued.
			if (m_cachedPrepareEventArgs.OutputValid != OutputValidity.Valid || realPrepareEventArgs == null)
				m_controller.SetPosition(FaderController.MinFaderPosition);

			if (m_displayLegend != null)
				{
				foreach (IDisplaysLegend legend in m_displayLegend)
					Singleton<TileBitmapValueLegendUpdater>.Instance.QueueDisplayLegend(legend, e);
				}
			}

		/// <summary>
		/// Outgoing value - translate new fader position, send it
		/// </summary>
		/// <param name="faderPos">fader position</param>
		public void HandlePositionEvent(int faderPos)
			{
			// Moves are dropped before any Prepare, when input is invalid, for non-real args, or
			// while a release is pending.
			if ((m_cachedPrepareEventArgs != null) && (m_cachedPrepareEventArgs.InputValid == InputValidity.Valid) && !m_needTouchedRelease && m_cachedPrepareEventArgs is RealPrepareEventArgs)
				Send(new RealValueEventArgs(/*unnormalize*/TravelToValue(faderPos)));
			}

		private double TravelToValue(double travelCoordinate)
			{
			// With no law, every position maps to the TravelMin from the most recent real Prepare.
			return m_transferCurve != null ? m_transferCurve.ControlToFunction(travelCoordinate) : m_lowerLimit;
			}

		// ReSharper disable UnusedMethodReturnValue.Local
		private double ValueToTravel(double realValue)
			{
			return m_transferCurve != null ? m_transferCurve.FunctionToControl(realValue) : FaderController.MinFaderPosition;
			}
		// ReSharper restore UnusedMethodReturnValue.Local

		public override void Display(ValueEventArgs e)
			{
			lock (m_inputControlSync)
				{
				var realValueEventArgs = e as RealValueEventArgs;
				if (realValueEventArgs == null)
					return;		// we don't handle TouchValueEventArgs here

				// set fader pos

				m_prepareValues = realValueEventArgs;
				// The cast truncates toward zero, so a travel of 512.8 sets position 512.
				m_controller.SetPosition((int)ValueToTravel(realValueEventArgs.RealValue));

				if (m_displayLegend != null)
					{
					var args = m_cachedPrepareEventArgs;
					var vals = m_prepareValues;
					// args is null if Display runs before any Prepare; no legend is queued then.
					if (args != null && vals != null)
						{
						foreach (IDisplaysLegend legend in m_displayLegend)
							Singleton<TileBitmapValueLegendUpdater>.Instance.QueueDisplayValue(legend, m_colors, vals, args, m_isTouched);
						}
					}
				}
			}

		protected override void ProcessDisconnection()
			{
			// Only a disconnection while touched needs a TouchOff and a later release; an
			// untouched fader keeps sending.
			if (!m_isTouched)
				return;

			Send(TouchValueEventArgs.TouchOff);
			m_needTouchedRelease = true;
			}

		public void HandleTouchEvent(bool touched)
			{
			m_isTouched = touched;
			// Sent before the lock, so touch state is forwarded even while a release is pending.
			Send(m_isTouched ? TouchValueEventArgs.TouchOn : TouchValueEventArgs.TouchOff);
			lock (m_touchSync)
				{
				if (!m_needTouchedRelease)
					return;

				// A re-touch stops the timer, and a release restarts the one-shot delay, so only a
				// release held for the full 500 ms clears the block.
				if (touched)
					{
					m_fireTimerCallback = false;
					m_touchedTimer.Change(Timeout.Infinite, Timeout.Infinite);
					}
				else
					{
					m_fireTimerCallback = true;
					m_touchedTimer.Change(c_debounceTouchDelayMs, Timeout.Infinite);
					}
				}
			}

		private void TouchedTimerCallback(object unused)
			{
			try
				{
				ThreadManager.AddAndSetDebugName("TouchedTimerCallback");
				lock (m_touchSync)
					{
					if (!m_fireTimerCallback)
						return;

					m_fireTimerCallback = false;
					m_needTouchedRelease = false;
					}
				// Runs outside m_touchSync; Display takes its own lock and returns at once if
				// m_prepareValues is null.
				Display(m_prepareValues);
				}
			catch (Exception ex)
				{
				sm_logger.TraceEvent(TraceEventType.Error, 0, "{0} failed with {1}", "TouchedTimerCallback", ex);

				// Rethrows only when the process is set to terminate on unhandled exceptions;
				// otherwise the error is logged and dropped.
				if (ProcessUtil.UnhandledExceptionsTerminateProcess)
					throw;
				}
			finally
				{
				ThreadManager.ClearDebugName();
				}
			}

		#region IDisposable pattern

		protected virtual void Dispose(bool canDisposeManagedResources)
			{
			// Only managed objects are held, so there is nothing to release when this is false.
			if (!canDisposeManagedResources)
				return;

			m_touchedTimer.Dispose();
			m_colors.Dispose();
			}

		public void Dispose()
			{
			Dispose(true);
			GC.SuppressFinalize(this);
			}

		#endregion
		}
	}
