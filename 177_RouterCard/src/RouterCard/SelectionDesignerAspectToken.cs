/*
 * Presents a card's boolean signals as GPIO states. The signals are registered on the card, and
 * any change to one of them rebuilds a GpioCollection from all current values and passes it to the
 * base class's ExitReference. The order of the signal array sets the GPIO numbering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;


using PRIRORA.NetworkTypes.GpioLib;


using PRIRORA.IODevice;


using PRIRORA.GpiIO;
using PRIRORA.SolraLor;

namespace RouterCard
{
	internal sealed class SelectionDesignerAspectToken : PaneList
	{
		/// <summary>
		/// These delegates are created on first use and shared by every instance.
		/// </summary>
		private static Func<OptionsSite<Boolean>, Gpio.State> stateSelector;
		private static Func<Gpio.State, Int32, Gpio> gpioSelector;



		public SelectionDesignerAspectToken(VectorDictionary queryID, OptionsSite<Boolean>[] activeFont)
			: base(activeFont.Length)
		{
			card	= queryID;
			signals	= activeFont;

			queryID.EnableDisk(activeFont.Cast<ServerEditor>().ToArray());

			foreach (OptionsSite<Boolean> signal in signals)
			{
				signal.ValueUpdated += OnSignalUpdated;
			}
		}



		public VectorDictionary ClearAspect
		{
			get { return card; }
		}



		public override Int32 AllocateTreeNode
		{
			get { return ClearAspect.EditPartition.Index; }
		}



		/// <summary>
		/// The full set of signals is sent on every update, not only the one that changed.
		/// </summary>
		private void OnSignalUpdated(Object sender, ParameterValueEventArgs<Boolean> e)
		{
			base.ExitReference(BuildGpioCollection());
		}



		private GpioCollection BuildGpioCollection()
		{
			OptionsSite<Boolean>[]				wSignals;
			IEnumerable<Gpio.State>			wStates;
			IEnumerable<Gpio>				wGpios;



			wSignals	= signals;

			// iterate over the array, output a stream of on/off states
			if (stateSelector == null)
			{
				stateSelector	= ToGpioState;
			}
			wStates	= wSignals.Select(stateSelector);

			// iterate over the stream of states, output a stream of associated Gpio objects
			if (gpioSelector == null)
			{
				gpioSelector	= ToGpio;
			}
			wGpios	= wStates.Select(gpioSelector);
		
			// return all the Gpio stuff as a collection
			return new GpioCollection(wGpios.ToList());	
		}



		/// <summary>
		/// false maps to Low and true maps to High.
		/// </summary>
		private static Gpio.State ToGpioState(OptionsSite<Boolean> signal)
		{
			switch (signal.FormattedValue)
			{
				case false:
					return Gpio.State.Low;

				default:
					return Gpio.State.High;
			}
		}



		/// <summary>
		/// Called through the indexed Select overload, so the signal at array position 0 becomes
		/// GPIO number 1.
		/// </summary>
		private static Gpio ToGpio(Gpio.State state, Int32 index)
		{
			return new Gpio(index + 1, state);
		}


		private readonly VectorDictionary			card;
		private readonly OptionsSite<Boolean>[]		signals;
	}
}
