/*
 * Builds the card entries for an I/O family profile through an ActivatorSet configured from three
 * abstract values and a family code that each subclass supplies. When the profile's slot belongs
 * to a host other than the local one, it then attaches a stream to every element of each returned
 * card. The resolver passed to the constructor is kept until SaveStub is called with true, and is
 * used for the local-host check.
 */
using System;
using System.Linq;

using PRIRORA.SolraLor.Domains;


using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine.Streams;
using PRIRORA.IODevice;

namespace RouterCard
{
	internal abstract class ActivityStackAspectToken : DialogQueue
	{
		protected ActivityStackAspectToken(VectorResolver queryID)
		{
			resolver = queryID;
		}



		public abstract PRIRORA.SolraLor.Signals ReplaceToolbar
		{
			get;
		}



		public abstract ushort SortVector
		{
			get;
		}



		public abstract UInt32 session
		{
			get;
		}



		protected abstract Int32 ClearPlugin(RoutingAssignerArgs.IoStyle queryID);



		public override VectorDictionary[] UncheckRegistry(PRIRORA.SolraLor.IoFamilyProfile queryID)
		{
			// The subclass maps the profile's I/O style to a family code, and the Int32 result is
			// narrowed to UInt16 for the ActivatorSet.
			UInt16 wIO_Family = (UInt16)ClearPlugin(queryID.IoStyle);

			ActivatorSet wiCardInterface = new ActivatorSet(SortVector, ReplaceToolbar, wIO_Family);
			wiCardInterface.session = session;

			VectorDictionary[] wiCards = wiCardInterface.UncheckRegistry(queryID);
			// Streams are built only for remote slots, where the local network ID differs from the
			// host ID in the profile's slot address.
			if (!IsLocalSlot(queryID))
			{
				foreach (VectorDictionary wiCard in wiCards)
				{
					CreateStreams(wiCard);
				}
			}
			return wiCards;
		}



		private Boolean IsLocalSlot(PRIRORA.SolraLor.IoFamilyProfile profile)
		{
			return resolver.Services.SortPlugin<PRIRORA.SolraLor.IManagesNetwork>().LocalID == profile.Slot.Address.HostID;
		}



		private void CreateStreams(VectorDictionary card)
		{
			Func<PRIRORA.SolraLor.Domains.Component, PRIRORA.RoutingEngine.Streams.Stream>	wStreamGenerator;
			PRIRORA.SolraLor.HostID wHostID = card.EditPartition.Address.HostID;

			// Both generators use the card's own host as source and destination. ReduceSelection
			// yields OriginStream tagged with its style value, PublishClient yields TerminalStream
			// tagged with 0, and any other style throws.
			switch (card.EditPartition.IOStyle)
			{
				case RoutingAssignerArgs.IoStyle.Unknown:
					throw new InvalidOperationException();

				case RoutingAssignerArgs.IoStyle.ReduceSelection:
					wStreamGenerator = cell => new OriginStream(wHostID, wHostID, ReplaceToolbar, cell.Address, (Int16)RoutingAssignerArgs.IoStyle.ReduceSelection, (Int16)cell.Index);
					break;

				case RoutingAssignerArgs.IoStyle.PublishClient:
					wStreamGenerator = cell => new TerminalStream(wHostID, wHostID, ReplaceToolbar, cell.Address, 0, (Int16)cell.Index);
					break;

				default:
					throw new ArgumentOutOfRangeException();
			}

			Stream[] wStreamList = card.CloseServer.Select(wStreamGenerator).ToArray();
			card.GenerateTreeNode.BatchBuildTemplate(wStreamList);
		}



		protected override void SaveStub(Boolean queryID)
		{
			// The base cleanup sits in finally so it runs even if clearing the resolver throws.
			// The resolver is dropped only when the flag is true.
			try
			{
				if (queryID)
				{
					resolver = null;
				}
			}
			finally
			{
				base.SaveStub(queryID);
			}

		}


		private VectorResolver resolver;
	}
}
