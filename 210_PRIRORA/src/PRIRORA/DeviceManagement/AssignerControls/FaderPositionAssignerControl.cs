/*
 * Drives a motorised fader from an assigner control and reports its movements back. Prepare builds
 * a law between real values and fader positions. Display moves the motor through that law, and
 * HandlePositionEvent converts fader positions back into sent real values. Touch state decides
 * whether the motor follows displayed values. On release the fader returns to the last displayed
 * value, either at once or after a delay run by a timer. A second timer resumes position reports
 * after a disconnection; its flags change under one lock, and Display's update runs under another.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.DeviceManagement.IO.Faders;
using PRIRORA.DeviceManagement.IO.Leds;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.Laws;
using PRIRORA.UtilsLib;

namespace PRIRORA.DeviceManagement.AssignerControls
{
	public class FaderPositionAssignerControl : AssignerControl, IDisposable
	{
		private static readonly SeverityTraceSource logger = new SeverityTraceSource("FaderPositionAssignerControl");

		public FaderPositionAssignerControl(string name,
		                                    AssignerRegularity regularity,
		                                    int regular,
		                                    int index,
		                                    FaderController faderController,
		                                    List<TileLed> tileLeds = null,
		                                    List<IDisplaysLegendOrValue> bitmapDisplays = null,
		                                    IReadOnlyList<IDisplayer> displayers = null,
		                                    LawBuilder.BuildLawIfCompatibleDelegate preferredLawBuilder = null) 
			: base(name, regularity, regular, index)
		{
			if (tileLeds != null) {
				foreach (TileLed tileLed in tileLeds) _ledAssignerOutputHandlers.Add(new LedAssignerOutputHandler(tileLed, LedAssignerOutputHandler.Flags.None));
			}
			_preferredLawBuilder = preferredLawBuilder;
			_faderController = faderController;
			_faderController.SetFaderPositionAssignerControl(this);
			// ToList makes a new list, so appending the bitmap displayer below never changes the
			// caller's list; if only bitmapDisplays is given, a list is created for it.
			_displayers = displayers != null ? displayers.ToList() : null;
			if (bitmapDisplays != null) {
				_displayers = _displayers ?? new List<IDisplayer>();
				_displayers.Add(new TileBitmapValueLegendDisplayer(bitmapDisplays, this));
			}
			_displayStringGenerator = new ValueDisplayStringGenerator(this, false);
			// Both timers are created without a due time, so they stay idle until Change arms
			// them.
			_reEnableReportingTimer = new Timer(EnablePositionEventsAfterDisconnectTimerCallback);
			_deTriggerCachedValueTimer = new Timer(DeTriggerCachedValueTimerCallback);
		}

		private readonly List<LedAssignerOutputHandler> _ledAssignerOutputHandlers = new List<LedAssignerOutputHandler>();
		private readonly FaderController _faderController;
		private readonly List<IDisplayer> _displayers;
		private readonly ValueDisplayStringGenerator _displayStringGenerator;
		private ILaw _law;
		private bool _inverseLaw;
		private int _preTouchDelayMs;
		private const int touchOnDelay = 2000;
		private double _travelMin;
		private PrepareEventArgs _currentPrepareEventArgs;
		private RealValueEventArgs _currentOutputValue;
		private bool _controlIsDisconnected;
		private bool _beenTouched;
		private bool _touched;
		private readonly Timer _reEnableReportingTimer;
		private bool _controlReconnectInitiallyDisconnected;
		private readonly Timer _deTriggerCachedValueTimer;
		private bool _useCachedValueOnNextTouchRelease;
		private readonly object _lockCurrentOutputState = new Object();
		private readonly object _lockReconnectState = new Object();
		private static readonly LedValueEventArgs fader_position_assigner_out_color = LedValueEventArgs.On;
		private const int reEnableReportingMs = 500;

		private readonly LawBuilder.BuildLawIfCompatibleDelegate _preferredLawBuilder;

		public override void Prepare(PrepareEventArgs e)
		{
			if (_ledAssignerOutputHandlers != null) {
				foreach (var h in _ledAssignerOutputHandlers) {
					h.HandlePrepare(e);
					h.HandleDisplay(fader_position_assigner_out_color);
				}
			}

			// Clearing the last output means a release before the next Display moves the fader to
			// the minimum position in UpdateFaderPosition.
			_currentOutputValue = null;

			// A private clone is kept so later changes to the caller's object cannot alter the
			// stored preparation; an equal argument keeps the existing copy.
			if (!e.Equals(_currentPrepareEventArgs)) {
				_currentPrepareEventArgs = (PrepareEventArgs)e.Clone();
			}

			RealPrepareEventArgs realPrepareEventArgs = _currentPrepareEventArgs as RealPrepareEventArgs;
			if (realPrepareEventArgs != null) {
				// The law maps between the prepared real range and the fader's
				// MinFaderPosition..MaxFaderPosition travel. Non-real preparations leave no law,
				// so both conversions fall back to fixed values.
				_law = LawBuilder.MakeMeALaw(realPrepareEventArgs,
					FaderController.MaxFaderPosition,
					FaderController.MinFaderPosition,
					.25, false,
					null,
					_preferredLawBuilder);
				_travelMin = realPrepareEventArgs.TravelMin;
				_inverseLaw = realPrepareEventArgs.TopDownVerticalTravel;
			} else {
				_law = null;
				_inverseLaw = false;
			}

			// Only DelayedValueRealPrepareEventArgs supplies a release delay; any other type gives
			// 0, meaning an immediate release. For example, a request of 3500 ms is logged as an
			// error and clamped to 2000 ms.
			_preTouchDelayMs = (_currentPrepareEventArgs as DelayedValueRealPrepareEventArgs)?.LikelyValueDelayMs ?? 0;
			if (_preTouchDelayMs > touchOnDelay) {
				logger.TraceEvent(TraceEventType.Error, "Prepare received invalid touch release delay request of {0}ms.", _preTouchDelayMs);
				_preTouchDelayMs = touchOnDelay;
			}
				
			// With no valid real output, the fader is parked at the bottom of its travel.
			if (_currentPrepareEventArgs.OutputValid != OutputValidity.OutputValid || realPrepareEventArgs == null) {
				_faderController.SetPosition(FaderController.MinFaderPosition);
			}

			if (_displayers != null) {
				foreach (var s in _displayers) s.RequestPrepare(e);
			}
		}

		/// <summary>
		/// When the law is inverted, a position is mirrored within the travel as Min + Max - p. For
		/// travel 0..1000, 300 becomes 700 and 700 becomes 300, so the same helper serves both
		/// directions.
		/// </summary>
		private double FunctionToControl(double function)
		{
			if (_inverseLaw) {
				return FaderController.MinFaderPosition + (FaderController.MaxFaderPosition - function);
			} else {
				return function;
			}
		}

		/// <summary>
		/// Converts a fader position to a real value, mirroring it first and then applying the law;
		/// with no law it reports _travelMin.
		/// </summary>
		private double RptFunctionToControl(double function)
		{
			double controlValue;
			if (_law != null) {
				controlValue = _law.ControlToFunction(FunctionToControl(function));
			} else {
				controlValue = _travelMin;
			}
			return controlValue;
		}

		public void HandlePositionEvent(int faderPos)
		{
			// A value is sent only after a real preparation with valid input, and not while a
			// disconnection is pending.
			if ((_currentPrepareEventArgs != null) && (_currentPrepareEventArgs.InputValid == InputValidity.InputValid) && (!_controlIsDisconnected) && (_currentPrepareEventArgs is RealPrepareEventArgs)) Send(new RealValueEventArgs(RptFunctionToControl(faderPos)));
			// While touched, the motor target is set to the reported position so it stays where
			// the hand put it.
			if (_touched) _faderController.SetPosition(faderPos);
		}

		/// <summary>
		/// Converts a real value to a fader position, applying the law and then the mirror; with no
		/// law it gives the minimum position.
		/// </summary>
		private double ControlToFunction(double control)
		{
			double functionValue;
			if (_law != null) {
				functionValue = FunctionToControl(_law.FunctionToControl(control));
			} else {
				functionValue = FaderController.MinFaderPosition;
			}
			return functionValue;
		}

		public override void Display(ValueEventArgs e)
		{
			if ((_currentPrepareEventArgs is null) || (_currentPrepareEventArgs.OutputValid != OutputValidity.OutputValid)) return;
			lock (_lockCurrentOutputState) {
				if (!(e is RealValueEventArgs realValueEventArgs)) return;
				_currentOutputValue = realValueEventArgs;
				// The int cast truncates a fractional position. While touched, the value is only
				// stored, and UpdateFaderPosition applies it after release.
				if (!_touched) _faderController.SetPosition((int)ControlToFunction(realValueEventArgs.RealValue));
				if (_displayers != null) {
					foreach (var s in _displayers) s.RequestDisplayValue(e, _beenTouched);
				}
			}
		}

		protected override void ProcessDisconnection()
		{
			// Only a control touched at disconnection sends TouchOff and blocks position reports
			// until HandleTouchEvent and its timer clear the block.
			if (_beenTouched) {
				Send(TouchValueEventArgs.TouchOff);
				_controlIsDisconnected = true;
			}
		}

		public void HandleTouchEvent(bool touched)
		{
			// _beenTouched follows the raw touch at once, while _touched, which gates the motor,
			// can be released late.
			_beenTouched = touched;
			if (_preTouchDelayMs == 0) {
				_touched = touched;
				if (!touched) {
					UpdateFaderPosition();
				}
			} else {
				// A release arms a one-shot timer instead of moving the fader. With a 300 ms
				// delay, touching again after 100 ms stops the timer, so _touched stays true and
				// the fader is not driven back.
				if (!touched) {
					_useCachedValueOnNextTouchRelease = true;
					_deTriggerCachedValueTimer.Change(_preTouchDelayMs, -1);
				} else {
					_touched = true;
					if (_useCachedValueOnNextTouchRelease) {
						_useCachedValueOnNextTouchRelease = false;
						_deTriggerCachedValueTimer.Change(-1, -1);
					}
				}
			}
			Send(_beenTouched ? TouchValueEventArgs.TouchOn : TouchValueEventArgs.TouchOff);
			// After a disconnection, a release starts a 500 ms timer that resumes reports, and a
			// touch cancels it. Reports therefore resume only once the fader has been left alone
			// for 500 ms.
			lock (_lockReconnectState) {
				if (_controlIsDisconnected) {
					if (touched) {
						_controlReconnectInitiallyDisconnected = false;
						_reEnableReportingTimer.Change(-1, -1);
					} else {
						_controlReconnectInitiallyDisconnected = true;
						_reEnableReportingTimer.Change(reEnableReportingMs, -1);
					}
				}
			}
		}

		private void UpdateFaderPosition()
		{
			// A local copy keeps the null check and the use on the same reference, even if Prepare
			// or Display replaces the field meanwhile.
			RealValueEventArgs currentOutputValue = _currentOutputValue;
			if (currentOutputValue != null && _currentPrepareEventArgs.OutputValid == OutputValidity.OutputValid) _faderController.SetPosition((int)ControlToFunction(currentOutputValue.RealValue));
			else _faderController.SetPosition(FaderController.MinFaderPosition);
		}

		private void EnablePositionEventsAfterDisconnectTimerCallback(object state)
		{
			try {
				ThreadManager.AddAndSetDebugName("EnablePositionEventsAfterDisconnectTimerCallback");
				lock (_lockReconnectState) {
					// The flag is checked under the same lock that HandleTouchEvent uses, so a
					// touch that cleared it keeps reports disabled. Exceptions are logged, and
					// rethrown only when the process setting asks for it.
					if (_controlReconnectInitiallyDisconnected) {
						_controlReconnectInitiallyDisconnected = false;
						_controlIsDisconnected = false;
					}
				}
			}
			catch (Exception ex) {
				logger.TraceEvent(TraceEventType.Error, 0, "EnablePositionEventsAfterDisconnectTimerCallback failed with {0}", ex);
				if (ProcessUtil.UnhandledExceptionsTerminateProcess) throw;
			}
			finally {
				ThreadManager.ClearDebugName();
			}
		}

		private void DeTriggerCachedValueTimerCallback(object state)
		{
			try {
				ThreadManager.AddAndSetDebugName("EnablePositionEventsAfterDisconnectTimerCallback");
				// Ends a delayed release: the motor stops following the hand and moves to the last
				// displayed value.
				_useCachedValueOnNextTouchRelease = false;
				_touched = false;
				UpdateFaderPosition();
			}
			catch (Exception ex) {
				logger.TraceEvent(TraceEventType.Error, 0, "EnablePositionEventsAfterDisconnectTimerCallback failed with {0}", ex);
				if (ProcessUtil.UnhandledExceptionsTerminateProcess) throw;
			}
			finally {
				ThreadManager.ClearDebugName();
			}
		}

		protected virtual void Dispose(bool canDisposeManagedResources)
		{
			// Only an explicit Dispose releases the timers and the string generator; without it
			// they are left as they are.
			if (canDisposeManagedResources) {
				_reEnableReportingTimer.Dispose();
				_deTriggerCachedValueTimer.Dispose();
				_displayStringGenerator.Dispose();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
