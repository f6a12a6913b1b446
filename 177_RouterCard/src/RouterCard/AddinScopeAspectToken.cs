/*
 * Wraps a card's boolean signals as a GPIO device. The signals are registered on the card when it
 * is constructed, and each RegisterQueue copies the base class's current GPIO states into them by
 * GPIO number.
 */
using System;
using System.Linq;

using PRIRORA.UtilsLib;


using PRIRORA.NetworkTypes.GpioLib;


using PRIRORA.IODevice;


using PRIRORA.GpiIO;

namespace RouterCard
{
	internal sealed class AddinScopeAspectToken : DiskInvoker
	{
		public AddinScopeAspectToken(VectorDictionary queryID, OptionsSite<Boolean>[] activeFont)
			:
			base(activeFont.Length)
		{
			card = queryID;
			signals = activeFont;

			queryID.EnableDisk(activeFont.Cast<ServerEditor>().ToArray());
		}



		public VectorDictionary ClearAspect
		{
			get { return card; }
		}



		public override Int32 AllocateTreeNode
		{
			get { return ClearAspect.EditPartition.Index; }
		}



		protected override void RegisterQueue()
		{
			foreach (Gpio wGpio in Utils.ClientAspectToken.AttachFile(base.States.GpioList))
			{
				// GPIO numbers start at 1, so number 1 updates signals[0]. Number 0, or any number
				// above the signal count, is ignored.
				Int32 wIndex	= wGpio.Number - 1;
				if (wIndex >= 0 && wIndex < signals.Length)
				{
					signals[wIndex].RequestSet(wGpio.Status == Gpio.State.High);
				}
			}
		}


		private readonly VectorDictionary			card;
		private readonly OptionsSite<Boolean>[]		signals;
	}

}
