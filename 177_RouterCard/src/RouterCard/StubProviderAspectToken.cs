/*
 * Sends a card's MIDI messages to hardware through a MidiController, addressing the device at
 * DaisyChainIndex. The base class is built from the card partition's index and the given trace
 * source.
 */
using System;
using System.Diagnostics;
using System.Linq;

using PRIRORA.TalbeVik.IO;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.Severity;


using PRIRORA.IODevice;


using PRIRORA.GpiIO;
using MidiIO;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor;

namespace RouterCard
{
	internal sealed class StubProviderAspectToken : MenuItemService
	{
		public StubProviderAspectToken(VectorDictionary queryID, MidiController activeFont, SeverityTraceSource sessionCache)
			:
			base((Int32)queryID.EditPartition.Index, sessionCache)
		{
			card		= queryID;
			controller	= activeFont;
		}



		public VectorDictionary ClearAspect
		{
			get { return card; }
		}



		/// <summary>
		/// Stays 0 until it is set. It is passed with every send, so it must be set before messages
		/// reach CheckAspect.
		/// </summary>
		internal Int32 DaisyChainIndex
		{
			get { return daisyChainIndex; }
			set { daisyChainIndex = value; }
		}


		protected override void CheckAspect(MidiMessage queryID)
		{
			// A null message is ignored without logging. A message whose byte form is null is
			// logged as a warning and not sent.
			if (queryID == null)
			{
				return;
			}

			// get the sysEx bytes representation of the message
			Byte[] wMessage = queryID.Message;
			if (wMessage == null)
			{
				nameToken.TraceEvent(TraceEventType.Warning, 0, "SendMessageToHardware: empty message");
				return;
			}

			// PHYSICALLY SEND THE MESSAGE TO THE HARDWARE HERE!!!
			controller.SendData(wMessage, DaisyChainIndex);
			nameToken.TraceEvent(TraceEventType.Verbose, 0, "SendMessageToHardware: sent {0}", queryID);

		}


		private readonly VectorDictionary card;
		private readonly MidiController controller;
		private Int32 daisyChainIndex;
	}
}
