/*
 * Follows the LED state of a control and acts only when that state changes. An LED turning on
 * swaps the function group, and turning off is passed to the shared LED-driven swapper. Prepare
 * keeps the latest prepare arguments and forces the LED off when output is not valid. Display
 * reacts to LED value events only while the last prepared output is valid.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerGroups
{
	internal class BookmarkEditor : AssignerControl
	{
		private readonly FunctionGroupSwapper functionGroupSwapper;

		/// <summary>
		/// Null means no state has been seen yet, so the first SetLedState call always acts, even
		/// for off.
		/// </summary>
		private Nullable<Boolean> ledOn;
		private readonly LedDrivenGroupSwapper ledDrivenGroupSwapper;
		private PrepareEventArgs prepareArgs;

		public BookmarkEditor(String name, AssignerRegularity regularity, Int32 firstNumber, Int32 secondNumber,
			LedDrivenGroupSwapper ledDrivenGroupSwapper) :
			base(name, regularity, firstNumber, secondNumber)
		{
			functionGroupSwapper = new FunctionGroupSwapper();

			this.ledDrivenGroupSwapper = ledDrivenGroupSwapper;
		}

		public Boolean QuoteFunction
		{
			get
			{
				Nullable<Boolean> flag = ledOn;
				if (!flag.HasValue) {
					return false;
				}

				return flag.GetValueOrDefault();
			}
		}

		public FunctionGroupSwapper FunctionGroupSwapper
		{
			get
			{
				return functionGroupSwapper;
			}
		}

		public override void Display(ValueEventArgs e)
		{
			var prepareArgs = this.prepareArgs;
			if ((prepareArgs == null) || (prepareArgs.OutputValid != OutputValidity.Valid)) {
				return;
			}

			if (e is LedValueEventArgs args) {
				SetLedState(args.LedStatus == LedStatus.On);
			}
		}

		public override void Prepare(PrepareEventArgs e)
		{
			prepareArgs = e;
			if (prepareArgs.OutputValid != OutputValidity.Valid) {
				SetLedState(false);
			}
		}

		private void SetLedState(Boolean isOn)
		{
			// A repeated state is ignored, so Swap runs once for each off-to-on change and not on
			// every Display.
			if (ledOn.HasValue && (ledOn.Value == isOn)) {
				return;
			}

			ledOn = isOn;
			if (isOn) {
				FunctionGroupSwapper.Swap();
			} else {
				HandleSwitchOff();
			}
		}

		private void HandleSwitchOff()
		{
			ledDrivenGroupSwapper.HandleLedSwitchOff();
		}
	}
}
