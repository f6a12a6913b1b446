/*
 * Ties a card to a StubTable base built from the card partition's index and the given trace
 * source, and exposes the card through ClearAspect.
 */
using System;
using System.Linq;

using PRIRORA.UtilsLib;


using PRIRORA.NetworkTypes.MidiLib;


using PRIRORA.IODevice;


using PRIRORA.GpiIO;
using MidiIO;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor;

namespace RouterCard
{
	internal sealed class ConditionInvokerAspectToken : StubTable
	{
		public ConditionInvokerAspectToken(VectorDictionary queryID, PRIRORA.Severity.SeverityTraceSource activeFont)
			:
			base((Int32)queryID.EditPartition.Index, activeFont)
		{
			card = queryID;
		}



		public VectorDictionary ClearAspect
		{
			get { return card; }
		}



		private readonly VectorDictionary card;
	}
}
