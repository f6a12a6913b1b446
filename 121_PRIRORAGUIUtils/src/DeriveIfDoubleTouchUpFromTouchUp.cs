/*
 * Turns TouchUp events into single and double touch actions by remembering the device and
 * timestamp of the previous touch up. Each call runs the single action, then runs the double
 * action when the same device lifted again within the system double-click time.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using PRIRORA.Severity;
using PRIRORA.Utils.NativeInterop.Win32;
using PRIRORA.UtilsLib;

namespace PRIRORA.GUIUtils
{
	public class DeriveIfDoubleTouchUpFromTouchUp : global::GUIUtils.ITouchUpActionTarget
	{
		private readonly SeverityTraceSource mTrace;
		
		/// <summary>
		/// This constructor does not chain to the parameterless one, so only the field initializers
		/// set the timestamp and the asserting placeholder for the double action.
		/// </summary>
		public DeriveIfDoubleTouchUpFromTouchUp(SeverityTraceSource trace)
		{
			mTrace = trace;
		}
		
		public DeriveIfDoubleTouchUpFromTouchUp()
		{
			mPriorUpTimestamp = Stopwatch.GetTimestamp();
			mActionToPerformOnDoubleTouchUp = () =>
				PriroraAssert.Assert(false, "InteractionEventTranslator: ActionToPerformOnDoubleTouchUp property was called before being set to a value.");
		}
		private TouchDevice mPriorUpTouchDevice;
		private long mPriorUpTimestamp = Stopwatch.GetTimestamp();
		private Action mActionToPerformOnSingleTouchUp;


		#region public interface
		///<summary>Get, set the action to perform on the TouchUp event.</summary>
		public Action ActionToPerformOnSingleTouchUp { get => mActionToPerformOnSingleTouchUp; set => mActionToPerformOnSingleTouchUp = value; }
		private Action mActionToPerformOnDoubleTouchUp = () =>
			PriroraAssert.Assert(false, "InteractionEventTranslator: ActionToPerformOnDoubleTouchUp property was called before being set to a value.");

		///<summary>Get, set method to be performed on event.</summary>
		public Action ActionToPerformOnDoubleTouchUp { get => mActionToPerformOnDoubleTouchUp; set => mActionToPerformOnDoubleTouchUp = value; }
		#endregion

		/// <param name="sender">The source object that raised the TouchUp event. Can be the target or bubbled up</param>
		public void DoubleTouchUpCheck(object sender, TouchEventArgs args)
		{
			// The single action runs on every touch up, including the second touch of a double.
			ActionToPerformOnSingleTouchUp?.Invoke();

			// The limit converts milliseconds to Stopwatch ticks, e.g. 500 ms at a Frequency of
			// 10,000,000 gives 5,000,000 ticks.
			if (args.TouchDevice == mPriorUpTouchDevice && ((Stopwatch.GetTimestamp() - mPriorUpTimestamp) < (Stopwatch.Frequency * User32.GetDoubleClickTime() / 1000)))
			{
				mTrace?.TraceEvent(TraceEventType.Information, 0, "AddDoubleClickLogicToTouchUp: Double touch up succesfully read");
				ActionToPerformOnDoubleTouchUp();
			}

			// State is updated after a double too, so a third quick touch by the same device
			// counts as another double.
			mPriorUpTouchDevice = args.TouchDevice;
			mPriorUpTimestamp = Stopwatch.GetTimestamp();
		}
	}
}
